/*
 * Query filters that pick out the rows a sync push has to upload. Each one is a Where clause on an
 * IQueryable, so it becomes part of the database query and can be chained with the others. Most of
 * them also leave out rows whose workspace is marked inaccessible.
 */
using System.Linq;
using System.Linq.Expressions;
using Weldeza.Shared;
using Weldeza.Shared.Models.TimeEntriesSharing;
using Weldeza.Storage.EntityFramework.Entities;
using Weldeza.Storage.EntityFramework.Entities.TimeEntriesSharing;

namespace Weldeza.Storage.EntityFramework.Queries.Sync
{
    internal static class PreparePushRequestEntitiesExtensions
    {
        /// <summary>
        /// Local means the row has never been given a server id. Sync status and workspace are not
        /// checked here.
        /// </summary>
        public static IQueryable<T> WhereLocal<T>(this IQueryable<T> query)
            where T : IServerEntity
            => query.Where(e => e.ServerId == null);

        /// <summary>
        /// T must expose a Workspace navigation. A row flagged for sync is still skipped when its
        /// workspace is inaccessible.
        /// </summary>
        public static IQueryable<T> WhereDirty<T>(this IQueryable<T> query)
            where T : IDatabaseSyncable, IWorkspaceRelatedEntity
            => query.Where(e => e.SyncStatus == SyncStatus.SyncNeeded && !e.Workspace.IsInaccessible);

        public static IQueryable<Workspace> WhereDirty(this IQueryable<Workspace> query)
            => query.Where(w => w.SyncStatus == SyncStatus.SyncNeeded && !w.IsInaccessible);

        /// <summary>
        /// By operator precedence, a project with any of the five property flags set passes even
        /// when its workspace is inaccessible. The workspace check applies only to projects that
        /// have no server id yet. For example, a renamed project in an inaccessible workspace is
        /// still returned.
        /// </summary>
        public static IQueryable<Project> WhereLocalOrDirty(this IQueryable<Project> query)
            => query.Where(p => p.NameSyncStatus == PropertySyncStatus.SyncNeeded
                    || p.IsPrivateSyncStatus == PropertySyncStatus.SyncNeeded
                    || p.IsActiveSyncStatus == PropertySyncStatus.SyncNeeded
                    || p.ColorSyncStatus == PropertySyncStatus.SyncNeeded
                    || p.ClientIdSyncStatus == PropertySyncStatus.SyncNeeded
                    || (p.ServerId == null && !p.Workspace.IsInaccessible));

        /// <summary>
        /// A pin change is pushed only for a project that already exists on the server.
        /// </summary>
        public static IQueryable<Project> WherePinDirty(this IQueryable<Project> query)
            => query.Where(p =>
                p.IsPinnedSyncStatus == PropertySyncStatus.SyncNeeded
                && p.ServerId.HasValue
                && !p.Workspace.IsInaccessible);

        public static IQueryable<Preferences> WhereDirty(this IQueryable<Preferences> query)
            => query.Where(p => p.SyncStatus == SyncStatus.SyncNeeded);

        public static IQueryable<User> WhereDirty(this IQueryable<User> query)
            => query.Where(u => u.SyncStatus == SyncStatus.SyncNeeded);

        /// <summary>
        /// A rejected invitation is left out even when it is flagged for sync.
        /// </summary>
        public static IQueryable<SharedTimeEntryInvitation> WhereDirty(this IQueryable<SharedTimeEntryInvitation> query)
            => query.Where(e => e.SyncStatus == SyncStatus.SyncNeeded && e.Status != SharedTimeEntryInvitationStatus.Rejected);

        /// <summary>
        /// Only rows deleted before they ever reached the server are dropped. ServerId null with
        /// IsDeleted true is excluded. ServerId 5 with IsDeleted true is kept, so the deletion can
        /// be sent.
        /// </summary>
        public static IQueryable<T> WhereNotLocalDelete<T>(this IQueryable<T> query)
            where T : IServerEntity, IDeletableEntity
        {
            return query.Where(te => te.ServerId.HasValue || !te.IsDeleted);
        }
    }
}
