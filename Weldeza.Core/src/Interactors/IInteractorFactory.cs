/*
 * Single entry point that groups each domain's interactor factory as a read-only property, from
 * analytics and sync through time entries, calendars, sharing and goals. A caller picks a factory,
 * calls one of its methods to get an IInteractor, then calls Execute on it to get the Task,
 * observable, disposable or value that does the work.
 */
namespace Weldeza.Core.Interactors;

public interface IInteractorFactory
{
    IAnalyticsInteractorFactory Analytics { get; }
    IMiscInteractorFactory Misc { get; }
    ISyncInteractorFactory Sync { get; }
    IWorkspacesInteractorFactory Workspaces { get; }
    IClientsInteractorFactory Clients { get; }
    IProjectsInteractorFactory Projects { get; }
    ITasksInteractorFactory Tasks { get; }
    ITagsInteractorFactory Tags { get; }
    IPreferencesInteractorFactory Preferences { get; }
    IUserInteractorFactory User { get; }
    ITimeEntriesInteractorFactory TimeEntries { get; }
    ITimelineEventsInteractorFactory TimelineEvents { get; }
    ITimeZonesInteractorFactory TimeZones { get; }
    /// <summary>
    /// The drop-down factory is exposed under the name AutoComplete, not DropDowns.
    /// </summary>
    IDropDownsInteractorFactory AutoComplete { get; }
    IRemindersInteractorFactory Reminders { get; }
    ILocalSettingsInteractorFactory LocalSettings { get; }
    IPomodoroInteractorFactory Pomodoro { get; }
    IAutotrackingInteractorFactory Autotracking { get; }
    IFavoritesInteractorFactory Favorites { get; }
    IDataManagementInteractorFactory DataManagement { get; }
    IExternalCalendarInteractorFactory ExternalCalendar { get; }
    ITimeEntrySuggestionsInteractorFactory TimeEntrySuggestions { get; }
    ITimeEntrySharingInteractorFactory TimeEntrySharing { get; }
    IGoalsInteractorFactory Goals { get; }
}
