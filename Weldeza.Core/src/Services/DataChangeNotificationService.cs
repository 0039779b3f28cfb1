using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Services;

namespace Weldeza.Core.Services
{
    /// <summary>
    /// Relays the database's change reports to the observers of each kind of data. Nothing is
    /// replayed: an observer hears only of changes made after it subscribed.
    /// </summary>
    public sealed class DataChangeNotificationService : IDataChangeNotificationService
    {
        private readonly Subject<Unit> workspaces = new Subject<Unit>();
        private readonly Subject<Unit> timeEntries = new Subject<Unit>();
        private readonly Subject<Unit> projects = new Subject<Unit>();
        private readonly Subject<Unit> tasks = new Subject<Unit>();
        private readonly Subject<Unit> clients = new Subject<Unit>();
        private readonly Subject<Unit> tags = new Subject<Unit>();
        private readonly Subject<User> user = new Subject<User>();
        private readonly Subject<Preferences> preferences = new Subject<Preferences>();
        private readonly Subject<Unit> favorites = new Subject<Unit>();
        private readonly Subject<Unit> externalCalendarIntegrations = new Subject<Unit>();
        private readonly Subject<Unit> calendarTimeEntrySuggestionResponses = new Subject<Unit>();
        private readonly Subject<Unit> sharedTimeEntryInvitations = new Subject<Unit>();
        private readonly Subject<Unit> goals = new Subject<Unit>();

        public IObservable<Unit> Workspaces => workspaces.AsObservable();
        public IObservable<Unit> TimeEntries => timeEntries.AsObservable();
        public IObservable<Unit> Projects => projects.AsObservable();
        public IObservable<Unit> Tasks => tasks.AsObservable();
        public IObservable<Unit> Clients => clients.AsObservable();
        public IObservable<Unit> Tags => tags.AsObservable();
        public IObservable<User> User => user.AsObservable();
        public IObservable<Preferences> Preferences => preferences.AsObservable();
        public IObservable<Unit> Favorites => favorites.AsObservable();
        public IObservable<Unit> ExternalCalendarIntegrations => externalCalendarIntegrations.AsObservable();
        public IObservable<Unit> CalendarTimeEntrySuggestionResponses => calendarTimeEntrySuggestionResponses.AsObservable();
        public IObservable<Unit> SharedTimeEntryInvitations => sharedTimeEntryInvitations.AsObservable();
        public IObservable<Unit> Goals => goals.AsObservable();

        public void ReportWorkspaceChanges() => workspaces.OnNext(Unit.Default);
        public void ReportTimeEntriesChanges() => timeEntries.OnNext(Unit.Default);
        public void ReportProjectsChanges() => projects.OnNext(Unit.Default);
        public void ReportTasksChanges() => tasks.OnNext(Unit.Default);
        public void ReportClientsChanges() => clients.OnNext(Unit.Default);
        public void ReportTagsChanges() => tags.OnNext(Unit.Default);
        public void ReportUserChanges(User changedUser) => user.OnNext(changedUser);
        public void ReportPreferencesChanges(Preferences changedPreferences) => preferences.OnNext(changedPreferences);
        public void ReportFavoritesChanges() => favorites.OnNext(Unit.Default);
        public void ReportExternalCalendarIntegrationsChanges() => externalCalendarIntegrations.OnNext(Unit.Default);
        public void ReportCalendarTimeEntrySuggestionResponsesChanges() => calendarTimeEntrySuggestionResponses.OnNext(Unit.Default);
        public void ReportSharedTimeEntryInvitationsChanges() => sharedTimeEntryInvitations.OnNext(Unit.Default);
        public void ReportGoalsChanges() => goals.OnNext(Unit.Default);
    }
}
