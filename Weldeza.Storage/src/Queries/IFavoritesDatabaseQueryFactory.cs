/*
 * Query factory that lists favorites and creates one from a DTO. Creation returns a Result holding
 * either the favorite or a CreateFavoriteFailure.
 */
using System.Collections.Immutable;
using System.Threading.Tasks;
using Weldeza.Shared;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.DTO;
using Weldeza.Shared.Models.Networking;

namespace Weldeza.Storage.Queries;

public interface IFavoritesDatabaseQueryFactory
{
    IQuery<Task<ImmutableList<Favorite>>> Get();
    IQuery<Task<Result<Favorite, CreateFavoriteFailure>>> Create(CreateFavoriteDto favoriteDto);
}
