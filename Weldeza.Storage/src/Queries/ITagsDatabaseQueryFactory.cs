/*
 * Query factory for tags. It lists all tags, creates one by name in a workspace given by local id,
 * and maps tag names to ids within a workspace.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Threading.Tasks;
using Weldeza.Shared;
using Weldeza.Shared.Models;

namespace Weldeza.Storage.Queries
{
    public interface ITagsDatabaseQueryFactory
    {
        IQuery<Task<ImmutableList<Tag>>> Get();
        IQuery<Task<Tag>> Create(string name, long workspaceLocalId);
        IQuery<Task<IEnumerable<long>>> GetIdsByNames(IEnumerable<string> names, long workspaceServerId, EntityIdType idType);
    }
}
