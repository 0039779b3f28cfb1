/*
 * Favorite interactors: observe the list, delete several by id (local ids by default), and create
 * one, yielding either the Favorite or a CreateFavoriteFailure.
 */
using System;
using System.Collections.Immutable;
using System.Threading.Tasks;
using Weldeza.Shared;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.DTO;

namespace Weldeza.Core.Interactors;

public interface IFavoritesInteractorFactory
{
    IInteractor<IObservable<ImmutableList<Favorite>>> ObserveFavorites();
    IInteractor<Task> Delete(long[] ids, EntityIdType idType = EntityIdType.Local);
    IInteractor<Task<Result<Favorite, CreateFavoriteFailure>>> Create(CreateFavoriteDto favoriteDto);
}
