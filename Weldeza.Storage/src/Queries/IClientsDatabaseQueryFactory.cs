/*
 * Creates a client by name in a workspace identified by its local id.
 */
using System.Threading.Tasks;
using Weldeza.Shared.Models;

namespace Weldeza.Storage.Queries
{
    public interface IClientsDatabaseQueryFactory
    {
        IQuery<Task<Client>> Create(string name, long workspaceLocalId);
    }
}
