/*
 * Query factory for the user record. It creates, updates and reads the user, and sets the default
 * workspace by an id of the stated EntityIdType.
 */
using System.Reactive;
using System.Threading.Tasks;
using Weldeza.Shared;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.DTO;

namespace Weldeza.Storage.Queries
{
    public interface IUserDatabaseQueryFactory
    {
        IQuery<Task<User>> Create(CreateUserDto user);
        IQuery<Task<User>> Update(UpdateUserDto user);
        IQuery<Task<User>> Get();
        IQuery<Task<Unit>> SetDefaultWorkspace(long workspaceId, EntityIdType idType);
    }
}
