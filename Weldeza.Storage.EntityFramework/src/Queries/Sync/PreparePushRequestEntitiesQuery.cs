/*
 * Gathers the locally changed records that must be sent to the server in one push and packs them
 * into a PushRequestEntities. ExecuteQuery opens one database context and reads each entity set,
 * filtered by its local, dirty or delete flags. It maps the rows to shared models, and the static
 * helpers sort time entries, goals, favorites and projects into create, update and delete lists.
 * Preferences are read together with the default project and task they point at and, when flagged,
 * every stored autotracking rule. Nothing is written back; the query only reads.
 */
using System.Collections.Immutable;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Weldeza.Shared;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Sync;
using Weldeza.Storage.EntityFramework.Entities;
using Weldeza.Storage.EntityFramework.Entities.Autotracking;
using Weldeza.Storage.EntityFramework.Mappings;
using Preferences = Weldeza.Shared.Models.Preferences;
using Task = Weldeza.Storage.EntityFramework.Entities.Task;
using TimeEntry = Weldeza.Storage.EntityFramework.Entities.TimeEntry;
using User = Weldeza.Shared.Models.User;

namespace Weldeza.Storage.EntityFramework.Queries.Sync
{
    internal sealed class PreparePushRequestEntitiesQuery : DbQuery<PushRequestEntities>
    {
        public PreparePushRequestEntitiesQuery(DbQueryContext context)
            : base(context)
        {
        }

        /// <summary>
        /// The same read, for the query that marks what is read as syncing under its own lock.
        /// </summary>
        internal PushRequestEntities Read() => ExecuteQuery();

        protected override PushRequestEntities ExecuteQuery()
        {
            // The context stays open until the method returns, so every read, including those
            // inside getPreferences and its callees, must finish first; ProjectToImmutableList
            // materializes each list while it is open.
            using var db = CreateDbContext();

            // Workspaces, clients, tasks and tags pass through both WhereLocal and WhereDirty, so
            // a row must satisfy both; projects use WhereLocalOrDirty instead.
            var workspaces = db.Workspaces.WhereLocal().WhereDirty().ProjectToImmutableList<Entities.Workspace, Shared.Models.Workspace>();
            var clients = db.Clients.Include(te => te.Workspace).WhereLocal().WhereDirty().ProjectToImmutableList<Entities.Client, Shared.Models.Client>();
            // The query is reused for two reads with different filters, and each read is run on
            // its own.
            var projectsQuery = db.Projects.Include(te => te.Workspace).Include(te => te.Client);

            var projects = projectsQuery.WhereLocalOrDirty().ProjectToImmutableList<Entities.Project, Shared.Models.Project>();
            var projectsDictionary = getProjects(projects);

            // Pin-dirty projects are read apart from the create/update split and passed on
            // separately, so one project can appear in both collections.
            var pinDirtyProjects = projectsQuery.WherePinDirty().ProjectToImmutableList<Entities.Project, Shared.Models.Project>();

            var tasks = db.Tasks.Include(t => t.Workspace).Include(t => t.Project).WhereLocal().WhereDirty().ProjectToImmutableList<Task, Shared.Models.Task>();
            var tags = db.Tags.Include(te => te.Workspace).WhereLocal().WhereDirty().ProjectToImmutableList<Entities.Tag, Shared.Models.Tag>();

            var preferences = getPreferences(db);
            // Yields null when no user row is dirty, and SingleOrDefault throws if more than one
            // is.
            var user = db.Users.WhereDirty().SingleOrDefault()?.ProjectTo<User>();

            var favorites = db.Favorites
                .Include(f => f.Workspace)
                .Include(f => f.Project)
                .Include(f => f.Task)
                .Include(f => f.Tags)
                .WhereDirty()
                .WhereNotLocalDelete()
                .ProjectToImmutableList<Entities.Favorite, Shared.Models.Favorite>();

            var favoritesGroup = getFavorites(favorites);

            var timeEntriesQuery = db.TimeEntries
                .Include(te => te.Workspace)
                .Include(te => te.Project)
                .Include(te => te.Task)
                .Include(te => te.Tags)
                .Include(te => te.AutotrackingContext);

            // Rows with a negative Duration are left out, while a null or zero Duration passes;
            // deleted entries that pass WhereNotLocalDelete are then routed to the delete list by
            // getTimeEntries.
            var timeEntriesToPush = timeEntriesQuery
                .Where(te => !te.Duration.HasValue || te.Duration >= 0)
                .WhereDirty()
                .WhereNotLocalDelete()
                .ProjectToImmutableList<TimeEntry, Shared.Models.TimeEntry>();

            var timeEntriesGroup = getTimeEntries(timeEntriesToPush);

            // Invitations are filtered on dirtiness alone, with no local-delete filter, unlike
            // favorites, time entries and goals.
            var sharedTimeEntryInvitations = db.SharedTimeEntryInvitations
                .Include(i => i.Workspace)
                .WhereDirty()
                .ProjectToImmutableList<Entities.TimeEntriesSharing.SharedTimeEntryInvitation, SharedTimeEntryInvitation>();

            var goals = db.Goals
                .Include(g => g.Workspace)
                .Include(g => g.Projects)
                .Include(g => g.Tasks)
                .Include(g => g.Tags)
                .WhereDirty()
                .WhereNotLocalDelete()
                .ProjectToImmutableList<Entities.Goal, Shared.Models.Goal>();

            var goalsGroup = getGoals(goals);

            return new PushRequestEntities(
                workspaces,
                clients,
                projectsDictionary,
                tasks,
                tags,
                favoritesGroup,
                timeEntriesGroup,
                sharedTimeEntryInvitations,
                goalsGroup,
                pinDirtyProjects,
                preferences,
                user);
        }

        /// <summary>
        /// Each entry lands in exactly one list, checked in this order: deleted first, even when it
        /// has a server id; then a present ServerId means update; otherwise create. Example:
        /// IsDeleted false with ServerId 42 goes to update, while IsDeleted true with no ServerId
        /// goes to delete.
        /// </summary>
        private static PushRequestEntities.EntityActionCollection<Shared.Models.TimeEntry> getTimeEntries(ImmutableList<Shared.Models.TimeEntry> timeEntries)
        {
            var create = ImmutableList.CreateBuilder<Shared.Models.TimeEntry>();
            var update = ImmutableList.CreateBuilder<Shared.Models.TimeEntry>();
            var delete = ImmutableList.CreateBuilder<Shared.Models.TimeEntry>();

            foreach (var timeEntry in timeEntries)
            {
                if (timeEntry.IsDeleted)
                {
                    delete.Add(timeEntry);
                    continue;
                }

                if (timeEntry.ServerId.HasValue)
                {
                    update.Add(timeEntry);
                    continue;
                }

                create.Add(timeEntry);
            }

            var group = new PushRequestEntities.EntityActionCollection<Shared.Models.TimeEntry>(
                create.ToImmutable(),
                update.ToImmutable(),
                delete.ToImmutable());

            return group;
        }

        /// <summary>
        /// The IsDeleted split fills only the create and delete slots, so a changed favorite that
        /// is not deleted is always sent as a create.
        /// </summary>
        private static PushRequestEntities.EntityActionCollection<Shared.Models.Favorite> getFavorites(ImmutableList<Shared.Models.Favorite> favorites)
        {
            var (deletedFavorites, createAndUpdateFavorites) = favorites.DistributeByPredicateToImmutable(favorite => favorite.IsDeleted);

            var group = new PushRequestEntities.EntityActionCollection<Shared.Models.Favorite>(
                createAndUpdateFavorites,
                ImmutableList<Shared.Models.Favorite>.Empty, // Cannot be updated, only created and deleted
                deletedFavorites);

            return group;
        }

        /// <summary>
        /// The same three-way split as getTimeEntries: deletion wins over a server id, then a
        /// ServerId means update, else create.
        /// </summary>
        private static PushRequestEntities.EntityActionCollection<Shared.Models.Goal> getGoals(ImmutableList<Shared.Models.Goal> goals)
        {
            var create = ImmutableList.CreateBuilder<Shared.Models.Goal>();
            var update = ImmutableList.CreateBuilder<Shared.Models.Goal>();
            var delete = ImmutableList.CreateBuilder<Shared.Models.Goal>();

            foreach (var timeEntry in goals)
            {
                if (timeEntry.IsDeleted)
                {
                    delete.Add(timeEntry);
                    continue;
                }

                if (timeEntry.ServerId.HasValue)
                {
                    update.Add(timeEntry);
                    continue;
                }

                create.Add(timeEntry);
            }

            var group = new PushRequestEntities.EntityActionCollection<Shared.Models.Goal>(
                create.ToImmutable(),
                update.ToImmutable(),
                delete.ToImmutable());

            return group;
        }

        private static PushRequestEntities.EntityActionCollection<Shared.Models.Project> getProjects(ImmutableList<Shared.Models.Project> projects)
        {
            // The two halves of the ServerId split are passed crossed over relative to their local
            // names, so the names do not tell which slot each fills; the delete slot is always
            // empty, so no project deletions are pushed from here.
            var (clientCreate, clientUpdate) = projects.DistributeByPredicateToImmutable(project => project.ServerId.HasValue);
            var projectsDictionary = new PushRequestEntities.EntityActionCollection<Shared.Models.Project>(
                clientUpdate,
                clientCreate,
                ImmutableList.Create<Shared.Models.Project>());

            return projectsDictionary;
        }

        private static PreferencesPushRequest getPreferences(WeldezaDatabase db)
        {
            // Null when no preferences row is dirty; SingleOrDefault throws if more than one is.
            var pushPreferences = db.Preferences.WhereDirty().SingleOrDefault()?.ProjectTo<Preferences>();
            if (pushPreferences == null)
                return new PreferencesPushRequest(null, null, null, null);

            // The stored ids are turned into full models with their workspace; a null id or an id
            // with no matching row gives null.
            var defaultProject = getProject(db, pushPreferences.DefaultProjectSettings.ProjectId);
            var defaultTask = getTask(db, pushPreferences.DefaultProjectSettings.TaskId);

            // Rules are attached only when this status equals SyncNeeded.
            var autotrackingRules = getAutotrackingRules(db, pushPreferences?.AutotrackingRulesSyncStatus);

            return new PreferencesPushRequest(pushPreferences, defaultProject, defaultTask, autotrackingRules);
        }

        /// <summary>
        /// Matches on the local Id column, not on a server id.
        /// </summary>
        private static Shared.Models.Project? getProject(WeldezaDatabase db, long? projectId)
        {
            if (!projectId.HasValue)
                return null;

            return db.Projects
                .Include(p => p.Workspace)
                .FirstOrDefault(p => p.Id == projectId.Value)
                ?.ProjectTo<Shared.Models.Project>();
        }

        private static Shared.Models.Task? getTask(WeldezaDatabase db, long? taskId)
        {
            if (!taskId.HasValue)
                return null;

            return db.Tasks
                .Include(t => t.Workspace)
                .FirstOrDefault(t => t.Id == taskId.Value)
                ?.ProjectTo<Shared.Models.Task>();
        }

        /// <summary>
        /// When a sync is needed, every stored rule is sent, not only the changed ones, so the
        /// request carries the full rule set. A null or any other status yields null, which differs
        /// from the empty list returned when sync is needed but no rules exist.
        /// </summary>
        private static ImmutableList<AutotrackingRulePushRequest>? getAutotrackingRules(
            WeldezaDatabase db, PropertySyncStatus? syncStatus)
        {
            if (syncStatus != PropertySyncStatus.SyncNeeded)
                return null;

            var allRules = db.AutotrackingRules
                .Include(r => r.Parameters)
                .Include(r => r.Workspace)
                .Include(r => r.Project)
                .Include(r => r.Task)
                .Include(r => r.Tags)
                .ToArray();

            var result = ImmutableList.CreateBuilder<AutotrackingRulePushRequest>();
            allRules.ForEach(rule => result.Add(createRuleRequest(rule)));

            return result.ToImmutable();
        }

        /// <summary>
        /// Missing workspace, project or task map to null. Tags and Parameters are read without
        /// null checks and rely on the Include calls in getAutotrackingRules having loaded them.
        /// </summary>
        private static AutotrackingRulePushRequest createRuleRequest(AutotrackingRule rule)
            => new AutotrackingRulePushRequest(
                rule.UniqueId,
                rule.Type,
                rule.Enabled,
                rule.Description,
                rule.Workspace?.ProjectTo<Shared.Models.Workspace>(),
                rule.Project?.ProjectTo<Shared.Models.Project>(),
                rule.Task?.ProjectTo<Shared.Models.Task>(),
                rule.Tags.ProjectToImmutableList<Entities.Tag, Shared.Models.Tag>(),
                rule.IsBillable,
                rule.SkipWhenTimerIsRunning,
                rule.StartWithoutConfirmation,
                getParameters(rule));

        /// <summary>
        /// Keys are parameter names compared with the default string comparer, which is
        /// case-sensitive.
        /// </summary>
        private static ImmutableDictionary<string, string> getParameters(AutotrackingRule rule)
            => rule.Parameters.ToImmutableDictionary(
                    p => p.Name,
                    p => p.Value);
    }
}
