/*
 * Publishes change signals for each data area, with every Report method paired by name with the
 * observable of the same area. Most streams carry Unit, a bare signal with no data, so a listener
 * learns only that something changed and must read the data elsewhere. User and Preferences are
 * the exceptions: their observables and Report methods use the model type instead.
 */
namespace Weldeza.Shared.Models.Services
{
    using System;
    using System.Reactive;

    public interface IDataChangeNotificationService
    {
        IObservable<Unit> Workspaces { get; }
        IObservable<Unit> TimeEntries { get; }
        IObservable<Unit> Projects { get; }
        IObservable<Unit> Tasks { get; }
        IObservable<Unit> Clients { get; }
        IObservable<Unit> Tags { get; }
        /// <summary>
        /// This stream is typed as User rather than Unit, matching the argument of
        /// ReportUserChanges.
        /// </summary>
        IObservable<User> User { get; }
        IObservable<Preferences> Preferences { get; }
        IObservable<Unit> Favorites { get; }
        IObservable<Unit> ExternalCalendarIntegrations { get; }
        IObservable<Unit> CalendarTimeEntrySuggestionResponses { get; }
        IObservable<Unit> SharedTimeEntryInvitations { get; }
        IObservable<Unit> Goals { get; }

        /// <summary>
        /// The Report methods take no argument, except those for User and Preferences, whose
        /// observables are typed to match.
        /// </summary>
        void ReportWorkspaceChanges();
        void ReportTimeEntriesChanges();
        void ReportProjectsChanges();
        void ReportTasksChanges();
        void ReportClientsChanges();
        void ReportTagsChanges();
        void ReportUserChanges(User user);
        void ReportPreferencesChanges(Preferences preferences);
        void ReportFavoritesChanges();
        void ReportExternalCalendarIntegrationsChanges();
        void ReportCalendarTimeEntrySuggestionResponsesChanges();
        void ReportSharedTimeEntryInvitationsChanges();
        void ReportGoalsChanges();
    }
}
