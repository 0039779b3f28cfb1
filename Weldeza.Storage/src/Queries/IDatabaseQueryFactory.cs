/*
 * Single entry point that bundles every per-area query factory as a property, so callers reach
 * time entry queries through TimeEntries, for example. Each factory method builds an IQuery whose
 * Execute returns the task.
 */
using System.Reactive;
using System.Threading.Tasks;

namespace Weldeza.Storage.Queries
{
    public interface IDatabaseQueryFactory
    {
        ISyncDatabaseQueryFactory Sync { get; }
        IUserDatabaseQueryFactory User { get; }
        IWorkspacesDatabaseQueryFactory Workspaces { get; }
        IEntitiesDatabaseQueryFactory Entities { get; }
        IClientsDatabaseQueryFactory Clients { get; }
        IPreferencesDatabaseQueryFactory Preferences { get; }
        IProjectsDatabaseQueryFactory Projects { get; }
        ITagsDatabaseQueryFactory Tags { get; }
        ITimeEntriesDatabaseQueryFactory TimeEntries { get; }
        IDropDownsDatabaseQueryFactory DropDowns { get; }
        ITimelineEventsDatabaseQueryFactory TimelineEvents { get; }
        IAnalyticsDatabaseQueryFactory Analytics { get; }
        IAutotrackingDatabaseQueryFactory Autotracking { get; }
        IUserOnboardingDatabaseQueryFactory UserOnboarding { get; }
        IFavoritesDatabaseQueryFactory Favorites { get; }
        IExternalCalendarDatabaseQueryFactory ExternalCalendar { get; }
        ITimeEntrySuggestionResponseDatabaseQueryFactory TimeEntrySuggestions { get; }
        ITimeEntrySharingDatabaseQueryFactory TimeEntrySharing { get; }
        IGoalsDatabaseQueryFactory Goals { get; }

        /// <summary>
        /// Operation on the whole store that sits outside the per-area factories. Its query yields
        /// a Unit task rather than an entity.
        /// </summary>
        IQuery<Task<Unit>> DeleteLocalUserData();
    }
}
