/*
 * Client interactors: fetch one by id or all in a workspace, or create one from a DTO. Ids are
 * read as local unless EntityIdType says otherwise.
 */
using System.Collections.Immutable;
using System.Threading.Tasks;
using Weldeza.Shared;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.DTO;

namespace Weldeza.Core.Interactors;

public interface IClientsInteractorFactory
{
    IInteractor<Task<Client>> GetById(long id, EntityIdType type = EntityIdType.Local);
    IInteractor<Task<ImmutableList<Client>>> GetAllInWorkspace(long workspaceId, EntityIdType type = EntityIdType.Local);
    IInteractor<Task<Client>> Create(CreateClientDto clientDto);
}
