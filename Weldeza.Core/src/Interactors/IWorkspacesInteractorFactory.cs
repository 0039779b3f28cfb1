/*
 * Declares interactors that read and observe workspaces and the default and current workspace ids.
 * Others check feature availability, read a workspace's hide-start-and-end-times preference, and
 * list its users and groups.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Threading.Tasks;
using Weldeza.Shared;
using Weldeza.Shared.Models;

namespace Weldeza.Core.Interactors
{
    public interface IWorkspacesInteractorFactory
    {
        /// <summary>
        /// Get and ObserveChanges both default onlyAccessible to true.
        /// </summary>
        IInteractor<Task<ImmutableList<Workspace>>> Get(bool onlyAccessible = true);

        IInteractor<Task<bool>> IsFeaturePermissionAvailable(long workspaceId, Feature feature);

        IInteractor<IObservable<HashSet<long>>> ObserveWorkspacesWithFeature(Feature feature);

        IInteractor<Task<Workspace>> GetDefault();
        IInteractor<IObservable<ImmutableList<Workspace>>> ObserveChanges(bool onlyAccessible = true);
        IInteractor<IObservable<long>> ObserveDefaultWorkspaceId();
        IInteractor<Task<Workspace>> GetById(long workspaceId, EntityIdType type = EntityIdType.Local);
        IInteractor<IObservable<bool>> ObserveHideStartAndEndTimesPreference(long workspaceId);
        /// <summary>
        /// Returns the ReplaySubject itself rather than an IObservable, so holders can also push
        /// values into it.
        /// </summary>
        IInteractor<System.Reactive.Subjects.ReplaySubject<long>> ObserveCurrentWorkspaceId();
        IInteractor<IObservable<WorkspaceUsersAndGroups>> GetUsersAndGroupsInWorkspace(long workspaceId);
    }
}
