/*
 * Declares interactors for logging out, observing user changes, reading the access level, setting
 * the default workspace and closing the account.
 */
using System;
using System.Threading.Tasks;
using System.Reactive;
using Weldeza.Core.Analytics;
using Weldeza.Core.Interactors.UserAccess;
using Weldeza.Shared;
using Weldeza.Shared.Models;

namespace Weldeza.Core.Interactors
{
    public interface IUserInteractorFactory
    {
        IInteractor<Task> Logout(LogoutSource source, bool forceLogout = false);
        IInteractor<IObservable<User>> ObserveChanges();
        /// <summary>
        /// Returns an AccessLevel directly, not wrapped in a Task.
        /// </summary>
        IInteractor<AccessLevel> GetAccessLevel();
        IInteractor<Task<Unit>> SetDefaultWorkspace(long workspaceId, EntityIdType idType);
        IInteractor<Task> CloseAccount();
    }
}
