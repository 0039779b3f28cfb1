using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading;
using Microsoft.Reactive.Testing;
using Weldeza.Shared.Models.Analytics;
using Weldeza.Core.Desktop.UI.DropDowns.TimeEntrySharing;
using Weldeza.Core.Desktop.UI.Services.AppUpdate;
using Weldeza.Core.Analytics;
using Weldeza.Core.Analytics.Events;
using Weldeza.Core.Services.DataManagement;
using Weldeza.Core.Interactors.UserAccess;
using Weldeza.Core.Sync;
using Weldeza.Shared.Extensions.Reactive;
using Weldeza.Shared.Models.Sync;
using Weldeza.Core.Desktop.UI;
using Weldeza.Core.Desktop.UI.TimeEntryGrouping;
using Weldeza.Core.Desktop.UI.ViewModels;
using Weldeza.Core.Desktop.UI.ViewModels.Controls;
using Weldeza.Shared.Models.SetupAssistant;
using ReactiveUI;
using Weldeza.Shared;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Models.Settings;
using Weldeza.Shared.Analytics.PostHog;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Autotracking;
using Weldeza.Shared.Models.DTO;
using Weldeza.Shared.Models.JumpList;
using Weldeza.Shared.Models.Onboarding;
using Weldeza.Shared.Models.TimeEntrySuggestions;
using CommandLineInterface;
using Xunit;
using static Weldeza.Tests.DesktopUiTests;

namespace Weldeza.Tests
{
    /// <summary>
    /// The desktop features, each through the view model the window binds, down to SQLite and
    /// the stand-in API, or to the interface of the platform service that ends the job on Windows.
    /// </summary>
    public sealed class DesktopFeatureTests
    {
        /// <summary>
        /// The one limit for every wait in the file: Timeout on observables and the deadline inside
        /// eventually.
        /// </summary>
        private static readonly TimeSpan patience = TimeSpan.FromSeconds(20);

        [Fact]
        public async Task SharedEntryAndCalendarSuggestionsAreAcceptedAsEntries()
        {
            using var owner = await TestContainer.SignedInAs(WeldezaApiStandIn.Owner);
            using var teammate = await TestContainer.SignedInAs(WeldezaApiStandIn.Teammate);
            var ownerServerId = (await owner.DatabaseQueryFactory.User.Get().Execute()).ServerId.Value;
            // A fresh GUID in the description means lookups by description match only this entry.
            var description = $"Pairing {Guid.NewGuid():N}";
            var workspaceId = (await teammate.InteractorFactory.Workspaces.GetDefault().Execute()).Id;
            var start = DateTimeOffset.Now.AddHours(-1);
            await teammate.InteractorFactory.TimeEntries.Create(CreateTimeEntryDto.From(workspaceId, description, start,
                sharedWithUsersServerIds: new[] { ownerServerId }, duration: TimeSpan.FromMinutes(30)), TimeEntryStartOrigin.ManualModeAddButton).Execute();
            // The teammate syncs first so the shared entry is on the server before the owner
            // pulls.
            await teammate.Synced();
            await owner.Synced();

            var calendar = owner.OnMain(() => owner.RootViewModel.Load<CalendarViewModel>());
            using var activation = owner.OnMain(() => calendar.Activator.Activate());
            owner.OnMain(() => calendar.SelectedDate.Accept(start.LocalDateTime.Date));
            // The calendar's blocks are read on the main thread; null, meaning no matching shared
            // suggestion yet, keeps polling.
            var suggestion = await eventually(() => owner.OnMain(() => calendar.TimeEntries.SingleOrDefault(block => block.TimeEntry is SharedTimeEntrySuggestion s && s.Description == description)));
            owner.OnMain(() => calendar.AcceptTimeEntrySuggestionCommand.Execute(suggestion));

            await eventually(async () =>
            {
                await owner.Synced();
                return (await owner.DatabaseQueryFactory.TimeEntries.GetAllVisible().Execute()).SingleOrDefault(entry => entry.Description == description && !entry.IsDeleted);
            });
            // Once accepted, the suggestion must leave the calendar; calendar is returned only as
            // a non-null marker.
            await eventually(() => owner.OnMain(() => calendar.TimeEntries.All(block => block.TimeEntry is not SharedTimeEntrySuggestion s || s.Description != description)) ? calendar : null);

            // A standup of the owner's calendar tracked on two earlier days is suggested in the
            // list on the day it was not; accepted, it becomes an entry and is synced.
            var ownerWorkspaceId = (await owner.InteractorFactory.Workspaces.GetDefault().Execute()).Id;
            // The standup is tracked 4 and 3 days ago, and the suggestion is expected on
            // StandupDaysAgo(2).
            foreach (var days in new[] { 4, 3 })
                await owner.InteractorFactory.TimeEntries.Create(CreateTimeEntryDto.From(ownerWorkspaceId, "Standup", WeldezaApiStandIn.StandupDaysAgo(days),
                    duration: TimeSpan.FromMinutes(30)), TimeEntryStartOrigin.ManualModeAddButton).Execute();
            await owner.InteractorFactory.Preferences.Update(new EditPreferencesDto { ShowEventsInCalendar = true }).Execute();
            await owner.InteractorFactory.ExternalCalendar.PullExternalCalendars(true).Execute();
            var list = owner.OnMain(() => owner.RootViewModel.Load<ListViewModel>());
            using var listActivation = owner.OnMain(() => list.Activator.Activate());
            TimeEntryByPropertiesGroupViewModel suggestedIn(IList<IGroupViewModel> rows)
                => rows.OfType<TimeEntryByPropertiesGroupViewModel>().SingleOrDefault(row => row.TimeEntry is CalendarEventTimeEntrySuggestion);
            // SingleOrDefault fails on two suggestion rows, and Timeout fails a missing one after
            // patience instead of hanging.
            var suggested = await list.TimeEntries.Select(suggestedIn).FirstAsync(row => row != null).Timeout(patience);
            Assert.Equal(("Standup", WeldezaApiStandIn.StandupDaysAgo(2)), (suggested.TimeEntry.Description, suggested.TimeEntry.Start));
            owner.OnMain(() => suggested.AcceptTimeEntrySuggestionCommand.Execute(suggested));
            // Accepting must take the suggestion row out of the list.
            await list.TimeEntries.FirstAsync(rows => suggestedIn(rows) == null).Timeout(patience);
            var accepted = await eventually(async () =>
            {
                await owner.Synced();
                return (await owner.OnServer()).TimeEntries.SingleOrDefault(entry => entry.Start == WeldezaApiStandIn.StandupDaysAgo(2));
            });
            // The server keeps durations in seconds: 1800 is the 30 minutes of the standup.
            Assert.Equal(("Standup", (long?)1800), (accepted.Description, accepted.Duration));
        }

        [Fact]
        public async Task EntryIsSharedWithATeammateFromTheEditDialog()
        {
            using var owner = await TestContainer.SignedInAs(WeldezaApiStandIn.Owner);
            using var teammate = await TestContainer.SignedInAs(WeldezaApiStandIn.Teammate);
            var teammateServerId = (await teammate.DatabaseQueryFactory.User.Get().Execute()).ServerId.Value;
            var description = $"Review {Guid.NewGuid():N}";
            var workspaceId = (await owner.InteractorFactory.Workspaces.GetDefault().Execute()).Id;
            var entry = await owner.InteractorFactory.TimeEntries.Create(CreateTimeEntryDto.From(workspaceId, description, DateTimeOffset.Now.AddHours(-2),
                duration: TimeSpan.FromMinutes(45)), TimeEntryStartOrigin.ManualModeAddButton).Execute();

            // The dialog gets the entry and the ids being edited, here only its own.
            var dialog = owner.OnMain(() => owner.RootViewModel.Load<EditTimeEntryDialogViewModel, EditTimeEntryDialogViewModelInput>(new EditTimeEntryDialogViewModelInput(entry, new[] { entry.Id })));
            using var activation = owner.OnMain(() => dialog.Activator.Activate());
            var sharing = dialog.EditableTimeEntry.TimeEntrySharingDropDown;
            using var dropDown = owner.OnMain(() => sharing.Activator.Activate());
            owner.OnMain(() => sharing.IsDropDownOpen.Accept(true));
            // Each poll blocks until Results emits, then looks for the teammate by server id; null
            // keeps polling.
            var teammateItem = await eventually(() => sharing.Results.FirstAsync().Wait()
                .OfType<TimeEntrySharingUserDropdownItemViewModel>().SingleOrDefault(item => item.User.ServerId == teammateServerId));
            owner.OnMain(() => teammateItem.Toggle.Execute(null));
            // The drop-down is closed after the toggle, and the share is then awaited in the local
            // database, not read at once.
            owner.OnMain(() => sharing.IsDropDownOpen.Accept(false));

            await eventually(async () => (await owner.DatabaseQueryFactory.Entities.GetById<TimeEntry>(entry.Id).Execute()).SharedWithServerUserIds.Contains(teammateServerId) ? entry : null);
            // The owner syncs so the share is on the server. The teammate syncs on each poll,
            // since the invitation may come later.
            await owner.Synced();
            await eventually(async () =>
            {
                await teammate.Synced();
                var invitations = await teammate.InteractorFactory.TimeEntrySharing.ObserveSharedTimeEntryInvitations().Execute().FirstAsync();
                return invitations.SingleOrDefault(invitation => invitation.Description == description);
            });
        }

        [Fact]
        public async Task ActivityTimelineIsRecordedGroupedCopiedAsEntryAndDeleted()
        {
            using var app = await TestContainer.SignedIn();
            var main = app.OnMain(() => app.RootViewModel.Load<MainViewModel>());
            using var mainActivation = app.OnMain(() => main.Activator.Activate());
            var calendar = main.Tabs.OfType<CalendarViewModel>().Single();
            using var calendarActivation = app.OnMain(() => calendar.Activator.Activate());
            // Events are created only once recording reports on, so they are not written while it
            // is still off.
            app.OnMain(() => calendar.RecordActivity.OnNext(true));
            await app.Timeline.IsRecording.FirstAsync(isOn => isOn).Timeout(patience);

            // What the recorder does on Windows as apps come to the front.
            var day = DateTime.Today.AddDays(-1);
            // Worked numbers: 10.0–10.2 and 10.2–10.4 are two 12-minute editor.exe spans back to
            // back, 24 minutes in all. 14.0–14.1 is a separate browser.exe span. The loop variable
            // is app_ because app is already taken.
            foreach (var (from, to, app_) in new[] { (10.0, 10.2, "editor.exe"), (10.2, 10.4, "editor.exe"), (14.0, 14.1, "browser.exe") })
                await app.InteractorFactory.TimelineEvents.Create(new CreateTimelineEventDto(day.AddHours(from), day.AddHours(to), "Notes", app_)).Execute();
            // The calendar's own timeline, on the day shown; a copy opens the calendar's edit dialog.
            var opened = new List<EditTimeEntryDialogViewModelInput>();
            // The handler must be in place before the copy runs. SetOutput completes the
            // interaction, and opened keeps each input so the copied entry can be read.
            using var editHandler = calendar.OpenEditDialog.RegisterHandler(context => { opened.Add(context.Input); context.SetOutput(Unit.Default); });
            app.OnMain(() => calendar.SelectedDate.Accept(day));
            var timeline = calendar.ActivityTimelineViewModel;
            using var timelineActivation = app.OnMain(() => timeline.Activator.Activate());
            // One notification on Recorded, sent only after the events exist and the date is
            // selected.
            app.Timeline.Recorded.OnNext(Unit.Default);

            // The chunks are only returned once there are exactly two, ordered by start, so index
            // 0 is the morning editor chunk.
            var chunks = await eventually(() => app.OnMain(() => timeline.Chunks.Count == 2 ? timeline.Chunks.OrderBy(chunk => chunk.Start).ToList() : null));
            Assert.Equal(new[] { "editor.exe" }, chunks[0].Items.Select(item => item.Filename));
            Assert.Equal(TimeSpan.FromMinutes(24), chunks[0].TotalDuration);

            // As the chunk's "Copy as time entry" menu item runs it.
            await app.OnMain(() => chunks[0].CopyAsTimeEntry.Execute(chunks[0])).Timeout(patience);
            var copy = (await eventually(() => app.OnMain(() => opened.SingleOrDefault()))).TimeEntryToEdit;
            // The copy starts at 10:00 local on that day, and its duration is in seconds: 24 × 60
            // = 1440.
            Assert.Equal((day.AddHours(10), 24 * 60L), (copy.Start.LocalDateTime, copy.Duration));

            var preferences = app.OnMain(() => app.RootViewModel.Load<PreferencesWindowViewModel, PreferencesWindowViewModel.Input>(new PreferencesWindowViewModel.Input(true)));
            using var preferencesActivation = app.OnMain(() => preferences.Activator.Activate());
            // Both the confirmation and the result dialog are answered, so DeleteAllTimelineData
            // can finish and return true.
            using var confirm = app.Confirm(preferences.DeleteTimelineDataDialog);
            using var result = app.Confirm(preferences.TimelineDataDeletionResultDialog);
            Assert.True(await app.OnMain(() => preferences.DeleteAllTimelineData.Execute()).Timeout(patience));
            Assert.Empty(await app.InteractorFactory.TimelineEvents.GetAll().Execute());
        }

        [Fact]
        public async Task ListGroupsDaysCollapsesAndShowsSummaryTotals()
        {
            using var app = await TestContainer.SignedIn();
            var workspaceId = (await app.InteractorFactory.Workspaces.GetDefault().Execute()).Id;
            var now = DateTimeOffset.Now;
            // Today holds 60 + 90 = 150 seconds; the 1800-second entry from yesterday is in the
            // other day group.
            foreach (var (start, seconds) in new[] { (now.AddMinutes(-5), 60), (now.AddMinutes(-3), 90), (now.AddDays(-1), 1800) })
                await app.InteractorFactory.TimeEntries.Create(CreateTimeEntryDto.From(workspaceId, "Write", start, duration: TimeSpan.FromSeconds(seconds)),
                    TimeEntryStartOrigin.ManualModeAddButton).Execute();

            var list = app.OnMain(() => app.RootViewModel.Load<ListViewModel>());
            using var activation = app.OnMain(() => list.Activator.Activate());
            IList<IGroupViewModel> rows(Func<IList<IGroupViewModel>, bool> until)
                => list.TimeEntries.FirstAsync(until).Timeout(patience).Wait();
            // The day groups are taken only once both days are present.
            var days = rows(r => r.OfType<TimeEntryByDateGroupViewModel>().Count() == 2).OfType<TimeEntryByDateGroupViewModel>().ToList();
            var today = days.Single(group => group.Date == now.LocalDateTime.Date);
            Assert.Equal(TimeSpan.FromSeconds(150), today.Duration);
            var banner = rows(_ => true).OfType<AlertBannerViewModel>().Single();
            await eventually(() => app.OnMain(() => banner.NumberOfUnsyncedEntitiesThatNeedAttention != "" ? banner : null));

            // Collapsing is seen by waiting for fewer rows than while expanded.
            var expandedRows = rows(_ => true).Count;
            app.OnMain(() => today.CollapseExpand.Execute(today));
            Assert.True(rows(r => r.Count < expandedRows).OfType<TimeEntryByDateGroupViewModel>().Single(group => group.Date == today.Date).IsExpanded == false);

            var summary = rows(_ => true).OfType<SummaryTotalViewModel>().Single();
            using var summaryActivation = app.OnMain(() => summary.Activator.Activate());
            // The total is compared as text in the improved duration format.
            var todayTotal = TimeSpan.FromSeconds(150).ToFormattedString(DurationFormat.Improved);
            await eventually(() => app.OnMain(() => summary.TodayTotal == todayTotal ? summary : null));
            // Execute's observable is subscribed here, not awaited; the switch is confirmed by
            // polling the mode below.
            app.OnMain(() => summary.SwitchMode.Execute(SummaryTotalMode.BillableHours).Subscribe());
            await eventually(() => app.OnMain(() => summary.SummaryTotalMode == SummaryTotalMode.BillableHours ? summary : null));

            var reports = await app.OnMain(() => summary.ViewReports.Execute(ExternalLinkElement.TotalsHeaderMenuReports)).Timeout(patience);
            Assert.StartsWith(WeldezaApiStandIn.Root.AbsoluteUri, reports);
            // The reports link is actually fetched and must answer with success.
            Assert.True((await new System.Net.Http.HttpClient().GetAsync(reports)).IsSuccessStatusCode);
        }

        [Fact]
        public async Task ReportsWebAppMobileAndPlanLinksOpen()
        {
            using var app = await TestContainer.SignedIn();
            var menu = app.OnMain(() => app.RootViewModel.Load<CogwheelMenuViewModel, bool>(true));
            var browser = new System.Net.Http.HttpClient();
            // The apps menu counts as unvisited at first; opening the links must clear that
            // (awaited at the end).
            await eventually(() => app.OnMain(() => menu.AppsMenuHasNotBeenVisited ? menu : null));

            foreach (var command in new[] { menu.OpenReports, menu.OpenWebApp })
            {
                var link = await app.OnMain(() => command.Execute()).Timeout(patience);
                Assert.StartsWith(WeldezaApiStandIn.Root.AbsoluteUri, link);
                Assert.True((await browser.GetAsync(link)).IsSuccessStatusCode);
            }

            // The mobile and plan links are only checked to be https, not fetched.
            Assert.StartsWith("https://", await app.OnMain(() => menu.OpenMobileApps.Execute()));
            Assert.StartsWith("https://", await app.OnMain(() => menu.OpenPlanApp.Execute()));
            await eventually(() => app.OnMain(() => menu.AppsMenuHasNotBeenVisited ? null : menu));
        }

        [Fact]
        public async Task PreferencesAreSavedAppliedAndSynced()
        {
            using var app = await TestContainer.SignedIn();
            var main = app.OnMain(() => app.RootViewModel.Load<MainViewModel>());
            using var mainActivation = app.OnMain(() => main.Activator.Activate());
            var menu = app.OnMain(() => app.RootViewModel.Load<CogwheelMenuViewModel, bool>(true));
            var preferences = await app.OnMain(() => menu.OpenPreferences.Execute(false)).Timeout(patience);
            using var activation = app.OnMain(() => preferences.Activator.Activate());
            // 25 is awaited as a sign that stored preferences have loaded before anything is
            // changed.
            await eventually(() => app.OnMain(() => preferences.PomodoroFocusInterval == 25 ? preferences : null));

            app.OnMain(() =>
            {
                preferences.UiMode = UiMode.Dark;
                preferences.PomodoroFocusInterval = 40;
                preferences.KeepWindowOnTop = true;
                preferences.IgnoreSSL = true;
                // Flipped instead of set, so it changes whatever its starting value.
                preferences.InstallUpdatesAutomatically = !preferences.InstallUpdatesAutomatically;
            });
            Assert.True(await preferences.ConfirmPomodoroStopIfNeeded());
            var changed = await app.OnMain(() => Observable.FromAsync(preferences.Save)).Timeout(patience);

            // Compared as sorted, distinct sets, so order and repeats of a group do not matter.
            // IgnoreSSL is reported under Proxy.
            Assert.Equal(new[] { SettingsGroup.Proxy, SettingsGroup.InstallUpdatesAutomatically, SettingsGroup.UiMode, SettingsGroup.KeepWindowOnTop, SettingsGroup.Pomodoro }.Order(),
                changed.Distinct().Order());
            Assert.True(app.LocalSettings.Proxy.CurrentValue.IgnoreSSL);
            Assert.Equal(app.OnMain(() => preferences.InstallUpdatesAutomatically), app.LocalSettings.InstallUpdatesAutomatically.CurrentValue);
            await main.Theme.FirstAsync(theme => theme == UiMode.Dark).Timeout(patience);
            await main.KeepWindowOnTop.FirstAsync(onTop => onTop).Timeout(patience);

            await app.Synced();
            // A second sign-in with the same email reads what the first synced to the server.
            using var elsewhere = await TestContainer.SignedInAs((await app.DatabaseQueryFactory.User.Get().Execute()).Email.ToString());
            var synced = await elsewhere.InteractorFactory.Preferences.Get().Execute();
            Assert.Equal((UiMode.Dark, 40, true), (synced.Theme, synced.PomodoroSettings.FocusIntervalInMinutes, synced.KeepWindowOnTop));
        }

        [Fact]
        public async Task GlobalHotkeysAreRegisteredAndRunTheirActions()
        {
            using var app = await TestContainer.SignedIn();
            var main = app.OnMain(() => app.RootViewModel.Load<MainViewModel>());
            using var mainActivation = app.OnMain(() => main.Activator.Activate());
            app.OnMain(() => app.RootViewModel.CogwheelMenuViewModel.SetTimerViewModel(main.TimerViewModel));
            using var timerActivation = app.OnMain(() => main.TimerViewModel.Activator.Activate());
            var preferences = app.OnMain(() => app.RootViewModel.Load<PreferencesWindowViewModel, PreferencesWindowViewModel.Input>(new PreferencesWindowViewModel.Input(true)));
            using var activation = app.OnMain(() => preferences.Activator.Activate());
            await eventually(() => app.OnMain(() => preferences.PomodoroFocusInterval == 25 ? preferences : null));
            var stopStart = new HotKey(KeyboardKey.S, KeyModifier.Control | KeyModifier.Alt);
            var showHide = new HotKey(KeyboardKey.H, KeyModifier.Control | KeyModifier.Alt);

            app.OnMain(() => (preferences.StopStartGlobalHotKey, preferences.ShowHideGlobalHotKey) = (stopStart, showHide));
            await app.OnMain(() => Observable.FromAsync(preferences.Save)).Timeout(patience);

            // ToTask subscribes at once, so the window toggle is caught even if it fires during
            // the polling below.
            var shown = main.ShowOrHideWindow.FirstAsync().Timeout(patience).ToTask();
            // Press returns false until the saved hotkey is registered, so it is polled rather
            // than pressed once.
            await eventually(() => app.HotKeys.Press(showHide) ? main : null);
            await shown;
            // The same stop/start hotkey toggles: the first press starts an entry, the second
            // stops it.
            Assert.True(app.HotKeys.Press(stopStart));
            await app.InteractorFactory.TimeEntries.ObserveRunningTimeEntry().Execute().FirstAsync(entry => entry != null).Timeout(patience);
            Assert.True(app.HotKeys.Press(stopStart));
            await app.InteractorFactory.TimeEntries.ObserveRunningTimeEntry().Execute().FirstAsync(entry => entry == null).Timeout(patience);
        }

        [Fact]
        public async Task InAppShortcutsRunTheMenuCommands()
        {
            using var app = await TestContainer.SignedIn();
            var main = app.OnMain(() => app.RootViewModel.Load<MainViewModel>());
            using var mainActivation = app.OnMain(() => main.Activator.Activate());
            var menu = app.RootViewModel.CogwheelMenuViewModel;
            app.OnMain(() => menu.SetTimerViewModel(main.TimerViewModel));
            using var timerActivation = app.OnMain(() => main.TimerViewModel.Activator.Activate());
            var running = app.InteractorFactory.TimeEntries.ObserveRunningTimeEntry().Execute();

            await app.OnMain(() => menu.New.Execute(TimeEntryStartOrigin.KeyboardShortcutNew)).Timeout(patience);
            var first = await running.FirstAsync(entry => entry != null).Timeout(patience);
            // The timer's editable entry changes type: EditableTimeEntryViewModel while running,
            // NonRunningTimerViewModel when stopped.
            await eventually(() => app.OnMain(() => main.TimerViewModel.EditableTimeEntry as EditableTimeEntryViewModel));
            await app.OnMain(() => menu.Stop.Execute(TimeEntryStopOrigin.Keyboard)).Timeout(patience);
            await running.FirstAsync(entry => entry == null).Timeout(patience);
            await eventually(() => app.OnMain(() => main.TimerViewModel.EditableTimeEntry as NonRunningTimerViewModel));
            await app.OnMain(() => menu.Continue.Execute(ContinueTimeEntryMode.KeyboardShortcutContinue)).Timeout(patience);
            // Continue starts a new entry, so its id must differ from the first.
            Assert.NotEqual(first.Id, (await running.FirstAsync(entry => entry != null).Timeout(patience)).Id);

            // DefaultIfEmpty gives the await a value if the sync command completes without
            // emitting. Awaiting an Rx observable that is empty throws.
            await app.OnMain(() => menu.ForceSync.Execute(ManualForceSyncOrigin.F5Shortcut).DefaultIfEmpty()).Timeout(patience);
            await eventually(async () => (await app.InteractorFactory.Misc.GetUnsyncedEntities().Execute()).IsEmpty ? menu : null);
            await app.OnMain(() => menu.SwitchMode.Execute(true)).Timeout(patience);
            Assert.True(app.OnMain(() => menu.IsManualMode));
            await eventually(async () => (await app.InteractorFactory.Preferences.Get().Execute()).TimeEntryStartStopInputMode == TimeEntryStartStopInputMode.Manual ? menu : null);
            Assert.NotNull(await app.OnMain(() => menu.OpenPreferences.Execute(true)).Timeout(patience));
        }

        [Fact]
        public async Task MiniTimerOpensStartsAnEntryKeepsItsPlaceAndCloses()
        {
            using var app = await TestContainer.SignedIn();
            var menu = app.RootViewModel.CogwheelMenuViewModel;
            // Replay(1) with Connect keeps the latest mini timer view model from before the
            // switch, so the one emitted by the switch is not missed. It is disconnected when the
            // method ends.
            var miniTimers = menu.MiniTimerViewModel.Replay(1);
            using var connection = miniTimers.Connect();

            await app.OnMain(() => menu.SwitchMiniTimerMode.Execute()).Timeout(patience);
            var mini = await miniTimers.FirstAsync(vm => vm != null).Timeout(patience);
            await eventually(async () => (await app.InteractorFactory.Preferences.Get().Execute()).UseMiniTimer ? mini : null);
            // Both activations sit in one CompositeDisposable and end together.
            using var activation = app.OnMain(() => new System.Reactive.Disposables.CompositeDisposable(mini.Activator.Activate(), mini.TimerViewModel.Activator.Activate()));
            var draft = await eventually(() => app.OnMain(() => mini.TimerViewModel.EditableTimeEntry as NonRunningTimerViewModel));
            app.OnMain(() => draft.DescriptionUserInput.Accept("Small window"));
            await app.OnMain(() => mini.TimerViewModel.Start.Execute(TimeEntryStartOrigin.MiniTimerPlayButton)).Timeout(patience);
            Assert.Equal("Small window", (await app.InteractorFactory.TimeEntries.ObserveRunningTimeEntry().Execute().FirstAsync(entry => entry != null).Timeout(patience)).Description);

            mini.MiniTimerWindowState.Save(new WindowStateSettings(left: 40, top: 30));
            // The window position saved by the mini timer must show in local settings; ValueOr(0)
            // reads the optional sides.
            Assert.Equal((40, 30), (app.LocalSettings.MiniTimerWindowState.CurrentValue.Left.ValueOr(0), app.LocalSettings.MiniTimerWindowState.CurrentValue.Top.ValueOr(0)));
            await app.OnMain(() => menu.SwitchMiniTimerMode.Execute()).Timeout(patience);
            await miniTimers.FirstAsync(vm => vm == null).Timeout(patience);
            await eventually(async () => (await app.InteractorFactory.Preferences.Get().Execute()).UseMiniTimer ? null : mini);
        }

        [Fact]
        public async Task TrayShowsTheRunningEntryAndTheWindowFollowsItsPreferences()
        {
            using var app = await TestContainer.SignedIn();
            var main = app.OnMain(() => app.RootViewModel.Load<MainViewModel>());
            using var mainActivation = app.OnMain(() => main.Activator.Activate());
            using var timerActivation = app.OnMain(() => main.TimerViewModel.Activator.Activate());
            var tray = app.RootViewModel.TrayToolTipViewModel;
            var workspaceId = (await app.InteractorFactory.Workspaces.GetDefault().Execute()).Id;
            await main.IsRunning.FirstAsync(isRunning => !isRunning).Timeout(patience);

            // No duration is given, so the entry is created running.
            await app.InteractorFactory.TimeEntries.Create(CreateTimeEntryDto.From(workspaceId, "In the tray", DateTimeOffset.Now.AddMinutes(-2)),
                TimeEntryStartOrigin.TimerPlayButton).Execute();
            await main.IsRunning.FirstAsync(isRunning => isRunning).Timeout(patience);
            Assert.Equal("In the tray", (await tray.RunningTimeEntry.FirstAsync(entry => entry != null).Timeout(patience)).Description);
            Assert.False(string.IsNullOrEmpty(await tray.RunningTimeEntryDuration.FirstAsync().Timeout(patience)));
            Assert.False(string.IsNullOrEmpty(await tray.TotalTimeTrackedToday.FirstAsync().Timeout(patience)));

            await app.InteractorFactory.Preferences.Update(new EditPreferencesDto { KeepWindowOnTop = true }).Execute();
            await main.KeepWindowOnTop.FirstAsync(onTop => onTop).Timeout(patience);
            await app.InteractorFactory.TimeEntries.StopRunningTimeEntry(TimeEntryStopOrigin.Manual).Execute();
            await main.IsRunning.FirstAsync(isRunning => !isRunning).Timeout(patience);
            await tray.IsRunning.FirstAsync(isRunning => !isRunning).Timeout(patience);
        }

        [Fact]
        public async Task TaskbarButtonsAndJumpListFollowTheEntries()
        {
            using var app = await TestContainer.SignedIn();
            var workspaceId = (await app.InteractorFactory.Workspaces.GetDefault().Execute()).Id;
            var now = DateTimeOffset.Now;
            // Alpha twice and Beta once. Recent is newest first, so Beta (3 h ago) comes before
            // Alpha. Frequent is by count, so Alpha (2) comes before Beta (1).
            foreach (var (description, hoursAgo) in new[] { ("Alpha", 5), ("Alpha", 4), ("Beta", 3) })
                await app.InteractorFactory.TimeEntries.Create(CreateTimeEntryDto.From(workspaceId, description, now.AddHours(-hoursAgo), duration: TimeSpan.FromMinutes(20)),
                    TimeEntryStartOrigin.ManualModeAddButton).Execute();
            var client = await app.InteractorFactory.Clients.Create(new CreateClientDto("Acme", workspaceId, EntityCreationOrigin.Timer, EntityCreationAction.ButtonClick)).Execute();
            var project = await app.InteractorFactory.Projects.Create(new CreateProjectDto { Name = "Website", WorkspaceId = workspaceId, ClientId = client.Id, Color = "#06aaf5" }).Execute();
            await app.InteractorFactory.Favorites.Create(new CreateFavoriteDto("Gamma", false, false, workspaceId, project.Select(p => p.Id, _ => 0L), null,
                Array.Empty<long>(), FavoriteCreationOrigin.AddFavoriteView)).Execute();
            var taskbar = app.RootViewModel.TaskbarViewModel;
            string[] names(IObservable<ImmutableList<TimeEntryJumpListItem>> items, int count)
                => items.FirstAsync(list => list.Count == count).Timeout(patience).Wait().Select(item => item.Description).ToArray();
            (bool Stop, bool Continue, bool New) enabled(ImmutableList<TaskbarButton> buttons) => (buttons[0].IsEnabled, buttons[1].IsEnabled, buttons[2].IsEnabled);

            Assert.Equal(new[] { "Beta", "Alpha" }, names(taskbar.RecentTimeEntries, 2));
            Assert.Equal(new[] { "Alpha", "Beta" }, names(taskbar.FrequentTimeEntries, 2));
            var favorite = Assert.Single(await taskbar.FavoriteTimeEntries.FirstAsync(list => list.Count == 1).Timeout(patience));
            Assert.Equal(("Gamma", "Website", "Acme"), (favorite.Description, favorite.ProjectName, favorite.ClientName));
            // Nothing is running yet, so Stop is off while Continue and New are on.
            await taskbar.Buttons.FirstAsync(buttons => enabled(buttons) == (false, true, true)).Timeout(patience);

            await app.OnMain(() => taskbar.Continue.Execute()).Timeout(patience);
            var continued = await app.InteractorFactory.TimeEntries.ObserveRunningTimeEntry().Execute().FirstAsync(entry => entry != null).Timeout(patience);
            Assert.Equal("Beta", continued.Description);
            // With the continued entry running, Continue turns off and Stop turns on.
            await taskbar.Buttons.FirstAsync(buttons => enabled(buttons) == (true, false, true)).Timeout(patience);

            // This mode is set before New, so New stops the continued entry and starts another,
            // with a different id.
            await app.InteractorFactory.Preferences.Update(new EditPreferencesDto { StartShortcutMode = StartShortcutMode.StopRunningTimerAndStartNewOne }).Execute();
            await app.OnMain(() => taskbar.New.Execute()).Timeout(patience);
            var started = await app.InteractorFactory.TimeEntries.ObserveRunningTimeEntry().Execute().FirstAsync(entry => entry != null && entry.Id != continued.Id).Timeout(patience);
            await app.OnMain(() => taskbar.Stop.Execute()).Timeout(patience);
            await taskbar.Buttons.FirstAsync(buttons => enabled(buttons) == (false, true, true)).Timeout(patience);
            // A stored duration shows the entry started from New was stopped.
            Assert.NotNull((await app.DatabaseQueryFactory.Entities.GetById<TimeEntry>(started.Id).Execute()).Duration);

            // The jump list's favourite task, then its stop task, with the arguments JumpListController gives them.
            var running = app.InteractorFactory.TimeEntries.ObserveRunningTimeEntry().Execute();
            // The command text is built from the favourite's own fields, as the jump list's
            // favourite task gives them.
            app.Run(new StartOptions { Description = favorite.Description, Project = favorite.ProjectName, Client = favorite.ClientName, Task = favorite.TaskName,
                Workspace = favorite.WorkspaceName, Organization = favorite.OrganizationName, Billable = favorite.IsBillable, IndividualTags = favorite.TagNames,
                Origin = TimeEntryStartOrigin.JumpListFavorites }.ToCommandText());
            var fromFavorite = await running.FirstAsync(entry => entry?.Description == "Gamma").Timeout(patience);
            Assert.Equal(("Website", "Acme"), (fromFavorite.Project?.Name, fromFavorite.Project?.Client?.Name));
            app.Run(new StopOptions { Origin = TimeEntryStopOrigin.JumpList }.ToCommandText());
            await running.FirstAsync(entry => entry == null).Timeout(patience);
        }

        [Fact]
        public async Task CommandLineStartStopAndContinue()
        {
            using var app = await TestContainer.SignedIn();
            var workspaceId = (await app.InteractorFactory.Workspaces.GetDefault().Execute()).Id;
            var client = await app.InteractorFactory.Clients.Create(new CreateClientDto("Acme", workspaceId, EntityCreationOrigin.Timer, EntityCreationAction.ButtonClick)).Execute();
            await app.InteractorFactory.Projects.Create(new CreateProjectDto { Name = "Website", WorkspaceId = workspaceId, ClientId = client.Id, Color = "#06aaf5" }).Execute();
            foreach (var tag in new[] { "red", "deep work" })
                await app.InteractorFactory.Tags.Create(new CreateTagDto(tag, workspaceId, EntityCreationOrigin.Timer, EntityCreationAction.ButtonClick)).Execute();
            var running = app.InteractorFactory.TimeEntries.ObserveRunningTimeEntry().Execute();

            // The quotes keep "deep work" as one tag with its space. Tags are compared sorted,
            // because their order is not fixed.
            app.Run("start -d Deploy -p Website -c Acme -t red -t \"deep work\" -b true");
            var started = await running.FirstAsync(entry => entry != null).Timeout(patience);
            Assert.Equal(("Deploy", "Website", "Acme", true), (started.Description, started.Project?.Name, started.Project?.Client?.Name, started.IsBillable));
            Assert.Equal(new[] { "deep work", "red" }, started.Tags.Select(tag => tag.Name).Order());

            app.Run("stop");
            await running.FirstAsync(entry => entry == null).Timeout(patience);
            app.Run("continue");
            var continued = await running.FirstAsync(entry => entry != null).Timeout(patience);
            Assert.Equal(("Deploy", "Website"), (continued.Description, continued.Project?.Name));
            Assert.NotEqual(started.Id, continued.Id);

            // A misspelled verb must only raise a parsing error in analytics; the continued entry
            // keeps running.
            app.Run("strat -d Typo");
            await eventually(() => app.Analytics.Tracked.OfType<CommandLineInterfaceParsingError>().FirstOrDefault());
            Assert.Equal(continued.Id, (await running.FirstAsync()).Id);
        }

        [Fact]
        public async Task DesktopShortcutsAreCreatedFromPreferencesAndFromAnEntry()
        {
            using var app = await TestContainer.SignedIn();
            var workspaceId = (await app.InteractorFactory.Workspaces.GetDefault().Execute()).Id;
            var project = await app.InteractorFactory.Projects.Create(new CreateProjectDto { Name = "Website", WorkspaceId = workspaceId, Color = "#06aaf5" }).Execute();
            var tags = new List<long>();
            foreach (var tag in new[] { "deep work", "ops" })
                tags.Add((await app.InteractorFactory.Tags.Create(new CreateTagDto(tag, workspaceId, EntityCreationOrigin.Timer, EntityCreationAction.ButtonClick)).Execute()).Id);
            await app.InteractorFactory.TimeEntries.Create(CreateTimeEntryDto.From(workspaceId, "Deploy", DateTimeOffset.Now.AddHours(-1), projectId: project.Select(p => p.Id, _ => 0L),
                tagsIds: tags, duration: TimeSpan.FromMinutes(10)), TimeEntryStartOrigin.ManualModeAddButton).Execute();

            var preferences = app.OnMain(() => app.RootViewModel.Load<PreferencesWindowViewModel, PreferencesWindowViewModel.Input>(new PreferencesWindowViewModel.Input(true)));
            using var preferencesActivation = app.OnMain(() => preferences.Activator.Activate());
            foreach (var type in new[] { DesktopShortcutType.EmptyTimeEntry, DesktopShortcutType.StopTimeEntry, DesktopShortcutType.ContinueLatestTimeEntry })
                app.OnMain(() => preferences.CreateDesktopShortcut.Execute(type));

            var list = app.OnMain(() => app.RootViewModel.Load<ListViewModel>());
            using var listActivation = app.OnMain(() => list.Activator.Activate());
            var row = list.TimeEntries.Select(rows => rows.OfType<TimeEntryByPropertiesGroupViewModel>().FirstOrDefault(r => r.Description == "Deploy"))
                .FirstAsync(r => r != null).Timeout(patience).Wait();
            app.OnMain(() => row.CreateDesktopShortcut.Execute(row));

            // Shortcuts are recorded in creation order; the one made from the list row is Session
            // and comes last.
            Assert.Equal(new[] { DesktopShortcutType.EmptyTimeEntry, DesktopShortcutType.StopTimeEntry, DesktopShortcutType.ContinueLatestTimeEntry, DesktopShortcutType.Session },
                app.Shortcuts.Created.Select(shortcut => shortcut.Type));
            // The shortcut runs the app with the arguments the desktop shortcuts service writes into it.
            app.Run(Weldeza.WPF.Services.Win32.DesktopShortcutsService.describe(app.Shortcuts.Created.Last()).Options.ToCommandText());
            var started = await app.InteractorFactory.TimeEntries.ObserveRunningTimeEntry().Execute().FirstAsync(entry => entry != null).Timeout(patience);
            Assert.Equal(("Deploy", "Website"), (started.Description, started.Project?.Name));
            Assert.Equal(new[] { "deep work", "ops" }, started.Tags.Select(tag => tag.Name).Order());
        }

        [Fact]
        public async Task SyncRunsOnDemandOverTheWebsocketAndPeriodically()
        {
            using var app = await TestContainer.SignedIn();
            using var elsewhere = await TestContainer.SignedInAs((await app.DatabaseQueryFactory.User.Get().Execute()).Email.ToString());
            var workspaceId = (await app.InteractorFactory.Workspaces.GetDefault().Execute()).Id;
            var description = $"Synced {Guid.NewGuid():N}";

            var list = app.OnMain(() => app.RootViewModel.Load<ListViewModel>());
            using var listActivation = app.OnMain(() => list.Activator.Activate());
            await app.InteractorFactory.TimeEntries.Create(CreateTimeEntryDto.From(workspaceId, description, DateTimeOffset.Now.AddHours(-1), duration: TimeSpan.FromMinutes(5)),
                TimeEntryStartOrigin.ManualModeAddButton).Execute();
            var menu = app.RootViewModel.CogwheelMenuViewModel;
            await app.OnMain(() => menu.ForceSync.Execute(ManualForceSyncOrigin.Menu).DefaultIfEmpty()).Timeout(patience);
            // The row counts as synced with no status or with InSync.
            await list.TimeEntries.Select(rows => rows.OfType<TimeEntryByPropertiesGroupViewModel>().SingleOrDefault(row => row.Description == description))
                .FirstAsync(row => row != null && row.SyncStatus is null or SyncStatus.InSync).Timeout(patience);

            // The other installation hears of it over the websocket, without syncing itself.
            await eventually(async () => (await elsewhere.DatabaseQueryFactory.TimeEntries.GetAllVisible().Execute()).SingleOrDefault(entry => entry.Description == description));

            // Periodic sync runs on a virtual clock, so 29 and 30 minutes pass in no real time.
            // Syncs is counted from SyncProgress.Syncing, with Interlocked because progress may
            // come in on another thread.
            var clock = new TestScheduler();
            var syncs = 0;
            // The counter subscribes before the periodic sync starts, so the first sync, which
            // runs as soon as it starts, is counted.
            using var counting = elsewhere.SyncManager.ProgressObservable.Where(progress => progress == SyncProgress.Syncing).Subscribe(_ => Interlocked.Increment(ref syncs));
            using var periodic = elsewhere.InteractorFactory.Sync.StartPeriodicSync(clock).Execute();
            await eventually(() => syncs >= 1 ? elsewhere : null);
            // The first run must end before the clock moves, or its Syncing could be counted after
            // the advance.
            await elsewhere.SyncManager.ProgressObservable.FirstAsync(progress => progress == SyncProgress.Synced).Timeout(patience);
            // After 29 virtual minutes no second sync may start. The half-second real delay gives
            // a sync set off wrongly time to show in the count.
            clock.AdvanceBy(TimeSpan.FromMinutes(29).Ticks);
            await Task.Delay(500);
            Assert.Equal(1, syncs);
            // One more minute makes 30 in all, which must set off the second sync.
            clock.AdvanceBy(TimeSpan.FromMinutes(1).Ticks);
            await eventually(() => syncs >= 2 ? elsewhere : null);
        }

        [Fact]
        public async Task ExportAndImportThroughTheWindow()
        {
            using var app = await TestContainer.SignedIn();
            var workspaceId = (await app.InteractorFactory.Workspaces.GetDefault().Execute()).Id;
            var day = DateTime.Today.AddDays(-1);
            foreach (var (description, hour) in new[] { ("Plan", 9), ("Build", 11) })
                await app.InteractorFactory.TimeEntries.Create(CreateTimeEntryDto.From(workspaceId, description, day.AddHours(hour), duration: TimeSpan.FromMinutes(45)),
                    TimeEntryStartOrigin.ManualModeAddButton).Execute();
            await app.InteractorFactory.Autotracking.UpdateAutotrackingRules(new AutotrackingRule[]
                { new AppTitleKeywordRule(0, "Visual Studio", AutotrackingKeywordMode.Contains) { Description = "Coding" } }).Execute();
            var directory = System.IO.Directory.CreateTempSubdirectory("weldeza-export").FullName;

            var window = await app.OnMain(() => app.RootViewModel.CogwheelMenuViewModel.OpenExportImport.Execute()).Timeout(patience);
            using var activation = app.OnMain(() => window.Activator.Activate());
            // Export waits until the window has chosen this workspace and set FromDate to day.
            await eventually(() => app.OnMain(() => window.SelectedWorkspace?.Id == workspaceId && window.FromDate == day ? window : null));
            var results = new List<string>();
            // The save dialog is answered with the suggested file name inside the temp directory.
            using var saveDialog = window.SaveExportDialog.RegisterHandler(context => context.SetOutput(System.IO.Path.Combine(directory, context.Input.FileName)));
            using var resultDialog = window.ExportImportResultDialog.RegisterHandler(context => { results.Add(context.Input.Item1); context.SetOutput(true); });

            foreach (var format in new[] { ExportImportFormat.Csv, ExportImportFormat.Json })
            {
                // Configuration data is included only in the JSON export, which is what the import
                // below reads rules from.
                app.OnMain(() => { window.Format = format; window.IncludeConfigurationData = format == ExportImportFormat.Json; });
                await app.OnMain(() => window.Export.Execute()).Timeout(patience);
            }
            var csv = System.IO.File.ReadAllLines(System.IO.Path.Combine(directory, "Weldeza Time Entries.csv"));
            // Three lines: the header and the two entries.
            Assert.Equal(3, csv.Length);
            Assert.Contains(csv, line => line.Contains("\"Build\""));

            var entries = await app.DatabaseQueryFactory.TimeEntries.GetAllVisible().Execute();
            // Every entry is deleted first, so the entries found afterwards come only from the
            // import.
            await app.InteractorFactory.TimeEntries.Delete(entries.Select(entry => entry.Id).ToArray(), TimeEntryDeleteOrigin.EditViewSingle).Execute();
            app.OnMain(() => window.ImportFileName = System.IO.Path.Combine(directory, "Weldeza Time Entries.json"));
            await app.OnMain(() => window.Import.Execute()).Timeout(patience);
            // The configuration's rules are added to those there are.
            Assert.Equal(new[] { "Coding", "Coding" }, (await app.DatabaseQueryFactory.Autotracking.GetAutotrackingRules().Execute()).Select(rule => rule.Description));

            var written = System.IO.Path.Combine(directory, "written.csv");
            // A CSV written by hand; 00:30:00 is 1800 seconds.
            System.IO.File.WriteAllLines(written, new[] { "Description,Start date,Start time,Duration,Billable", $"Review,{day:yyyy-MM-dd},15:00:00,00:30:00,No" });
            app.OnMain(() => window.ImportFileName = written);
            await app.OnMain(() => window.Import.Execute()).Timeout(patience);

            // One result per run, in order: two exports, then two imports.
            Assert.Equal(Enumerable.Repeat(Resources.ExportSuccessfulTitle, 2).Concat(Enumerable.Repeat(Resources.ImportSuccessfulTitle, 2)), results);
            var imported = (await app.DatabaseQueryFactory.TimeEntries.GetAllVisible().Execute()).Where(entry => !entry.IsDeleted)
                .Select(entry => (entry.Description, entry.Start.LocalDateTime, entry.Duration)).OrderBy(entry => entry.LocalDateTime);
            // 2700 seconds are the 45 minutes of each exported entry.
            Assert.Equal(new[] { ("Plan", day.AddHours(9), (long?)2700), ("Build", day.AddHours(11), 2700), ("Review", day.AddHours(15), 1800) }, imported);
        }

        [Fact]
        public async Task NewsFeedShowsTheNewsForThisVersionAndChannelAndMarksThemRead()
        {
            using var app = await TestContainer.SignedIn();
            var feed = app.RootViewModel.NewsFeedViewModel;

            // Of the stand-in's news, only these are for a stable 1.0.0 installation today.
            Assert.Equal(new[] { "Calendar", "Goals" }, (await feed.News.FirstAsync(news => news.Count > 0).Timeout(patience)).Select(item => item.Title));
            Assert.True(await feed.HasNews.FirstAsync().Timeout(patience));
            await feed.HasUnreadNews.FirstAsync(unread => unread).Timeout(patience);

            await app.OnMain(() => feed.OpenNewsFeedWindow.Execute()).Timeout(patience);
            var shown = feed.NewsItem.Replay();
            using var showing = shown.Connect();
            Assert.Equal("Calendar", (await shown.FirstAsync().Timeout(patience)).Title);
            // On the first item there is no previous item to show.
            Assert.False(await feed.ShowPreviousItem.CanExecute.FirstAsync());
            await app.OnMain(() => feed.ShowNextItem.Execute()).Timeout(patience);
            Assert.Equal("Goals", (await shown.FirstAsync(item => item.Title == "Goals").Timeout(patience)).Title);
            Assert.Equal(string.Format(Resources.NewsPaging, 2, 2), await feed.CurrentNewsItemLabel.FirstAsync().Timeout(patience));

            // Reaching the last item is expected to leave no unread news, and its id is stored as
            // seen.
            await feed.HasUnreadNews.FirstAsync(unread => !unread).Timeout(patience);
            Assert.True(app.LocalSettings.SeenNews.CurrentValue.IsSeen((await shown.FirstAsync()).Id));
        }

        [Fact]
        public async Task FeedbackWithAScreenshotIsSent()
        {
            using var app = await TestContainer.SignedIn();
            var feedback = await app.OnMain(() => app.RootViewModel.CogwheelMenuViewModel.OpenFeedback.Execute()).Timeout(patience);
            var screenshot = System.IO.Path.Combine(System.IO.Directory.CreateTempSubdirectory("weldeza-feedback").FullName, "screenshot.png");
            System.IO.File.WriteAllBytes(screenshot, new byte[2048]);
            using var picker = feedback.AttachFileDialog.RegisterHandler(context => context.SetOutput(screenshot));
            using var sent = app.Confirm(feedback.SuccessfullySentMessageDialog);
            // FirstAsync().Replay() and Connect capture the single focus signal even if it fires
            // before it is awaited. The close signal below is caught the same way.
            var textFocused = feedback.TriggerFeedbackTextFocus.FirstAsync().Replay();
            using var focusing = textFocused.Connect();
            var closed = feedback.TriggerClose.FirstAsync().Replay();
            using var closing = closed.Connect();

            app.OnMain(() => feedback.Topic = feedback.PossibleTopics[0]);
            // Sending with a topic and no text is expected to focus the text box instead of
            // sending.
            await app.OnMain(() => feedback.Send.Execute()).Timeout(patience);
            await textFocused.Timeout(patience);

            app.OnMain(() => feedback.FeedbackText = "The timer stops when the laptop sleeps.");
            await app.OnMain(() => feedback.AttachFile.Execute()).Timeout(patience);
            // The file picked is the 2048 zero bytes written above, so that is the size reported.
            Assert.Equal((true, 2048L), app.OnMain(() => (feedback.IsFileAttached, feedback.AttachedFileSize)));
            await app.OnMain(() => feedback.Send.Execute()).Timeout(patience);
            await closed.Timeout(patience);
            Assert.False(app.OnMain(() => feedback.IsSendingError));
        }

        [Fact]
        public async Task WelcomeOnboardingTakesTheIntentAndThemeThenOpensTheMainView()
        {
            using var app = await TestContainer.SignedIn();
            // The screen is the top of the navigation stack.
            object screen() => app.OnMain(() => app.RootViewModel.Router.NavigationStack.LastOrDefault());
            await app.OnMain(() => Observable.FromAsync(app.OnboardingNavigation.NavigateToOnboardingOrProceed)).Timeout(patience);
            var welcome = Assert.IsType<WelcomeWindowViewModel>(screen());
            using var activation = app.OnMain(() => welcome.Activator.Activate());
            Assert.Equal(Resources.Continue, app.OnMain(() => welcome.PrimaryButtonText));

            await app.OnMain(() => welcome.SelectIntentCommand.Execute(TimeTrackingIntent.Freelancing)).Timeout(patience);
            Assert.Equal(TimeTrackingIntent.Freelancing, app.LocalSettings.TimeTrackingIntent.CurrentValue);
            Assert.Equal((WelcomeOnboardingStep.ThemeChoice, Resources.Finish), app.OnMain(() => (welcome.CurrentStep, welcome.PrimaryButtonText)));

            // Connected before the primary button is pressed, so the finish signal cannot go by
            // unseen.
            var finished = welcome.FinishOnboarding.FirstAsync().Replay();
            using var finishing = finished.Connect();
            app.OnMain(() => welcome.Theme = UiMode.Dark);
            await app.OnMain(() => welcome.PrimaryButtonCommand.Execute()).Timeout(patience);
            await finished.Timeout(patience);
            Assert.Equal(UiMode.Dark, (await app.InteractorFactory.Preferences.Get().Execute()).Theme);

            app.OnMain(welcome.NavigateToMainView);
            await eventually(() => screen() as MainViewModel);
            // After onboarding has finished, the same call must stay on the main view.
            await app.OnMain(() => Observable.FromAsync(app.OnboardingNavigation.NavigateToOnboardingOrProceed)).Timeout(patience);
            Assert.IsType<MainViewModel>(screen());
        }

        [Fact]
        public async Task OnboardingHintsAreShownSkippedAndDismissed()
        {
            using var app = await TestContainer.SignedIn();
            var main = app.OnMain(() => app.RootViewModel.Load<MainViewModel>());
            using var mainActivation = app.OnMain(() => main.Activator.Activate());
            var hints = main.TimerViewModel.TimerOnboardingViewModel;

            await hints.ShowDescriptionHint.FirstAsync(show => show).Timeout(patience);
            await app.OnMain(() => hints.SkipDescriptionHint.Execute()).Timeout(patience);
            await hints.ShowStartButtonHint.FirstAsync(show => show).Timeout(patience);
            Assert.False(await hints.ShowDescriptionHint.FirstAsync());

            await app.OnMain(() => hints.DismissBasicOnboarding.Execute()).Timeout(patience);
            await hints.ShowStartButtonHint.FirstAsync(show => !show).Timeout(patience);
            var userId = (await app.DatabaseQueryFactory.User.Get().Execute()).ServerId.Value;
            Assert.Equal(OnboardingElement.ListViewEntry,
                (await app.DatabaseQueryFactory.UserOnboarding.GetUserOnboardingForFlow(userId, OnboardingFlowType.Basic).Execute()).LastFinishedStep.Element);
        }

        [Fact]
        public async Task SetupAssistantCardsActAndSkip()
        {
            using var app = await TestContainer.SignedIn();
            app.LocalSettings.TimeTrackingIntent.Save(TimeTrackingIntent.Freelancing);
            // The main view starts the setup assistant service, which reveals the cards to a new freelancer.
            var main = app.OnMain(() => app.RootViewModel.Load<MainViewModel>());
            using var mainActivation = app.OnMain(() => main.Activator.Activate());
            var assistant = app.OnMain(() => app.RootViewModel.Load<SetupAssistantViewModel>());
            using var activation = app.OnMain(() => assistant.Activator.Activate());
            SetupAssistantItemType[] types(IEnumerable<SetupAssistantItem> items) => items.Select(item => item.Type).ToArray();
            var revealed = types(await assistant.ActiveSetupItems.FirstAsync(items => items.Any()).Timeout(patience));
            var done = new[] { SetupAssistantItemType.Projects, SetupAssistantItemType.ManualMode, SetupAssistantItemType.Reports, SetupAssistantItemType.Minitimer };
            Assert.Subset(revealed.ToHashSet(), done.ToHashSet());
            // Idle detection is on already, so its card stays hidden.
            Assert.DoesNotContain(SetupAssistantItemType.IdleDetection, revealed);
            var urls = assistant.OpenUrl.Replay();
            using var opening = urls.Connect();

            async Task act(SetupAssistantItem item, ReactiveCommand<Unit, Unit> action)
            {
                await app.OnMain(() => assistant.OpenSetupCard.Execute(item)).Timeout(patience);
                await app.OnMain(() => action.Execute()).Timeout(patience);
            }
            await act(SetupAssistantItem.ManualModeGeneric, assistant.CardAction);
            await act(SetupAssistantItem.ReportsTeam, assistant.CardAction);
            await act(SetupAssistantItem.MinitimerGeneric, assistant.CardSkip);
            // The service completes the projects card once there is a project.
            var workspaceId = (await app.InteractorFactory.Workspaces.GetDefault().Execute()).Id;
            await app.InteractorFactory.Projects.Create(new CreateProjectDto { Name = "Website", WorkspaceId = workspaceId, Color = "#06aaf5" }).Execute();

            Assert.Equal(TimeEntryStartStopInputMode.Manual, (await app.InteractorFactory.Preferences.Get().Execute()).TimeEntryStartStopInputMode);
            Assert.StartsWith(WeldezaApiStandIn.Root.AbsoluteUri, await urls.FirstAsync().Timeout(patience));
            await assistant.ActiveSetupItems.FirstAsync(items => types(items).SequenceEqual(revealed.Except(done))).Timeout(patience);
            await assistant.PreviouslyViewedSetupItems.FirstAsync(items => types(items).SequenceEqual(new[] { SetupAssistantItemType.Minitimer })).Timeout(patience);
        }

        [Fact]
        public async Task TryWeldezaModalIsShownToAnAccountOlderThanAWeekAndRemembered()
        {
            using var app = await TestContainer.SignedInAs(WeldezaApiStandIn.Owner);
            var main = app.OnMain(() => app.RootViewModel.Load<MainViewModel>());
            var slides = new List<int>();
            var links = new List<string>();
            // The dialog as the user goes through it: details, the mobile app page, back, dismiss.
            using var dialog = main.TryWeldezaModal.RegisterHandler(context =>
            {
                // Inside the handler the four commands run in order, and the slide is noted after
                // each. Across them exactly one link is opened.
                var modal = main.TryWeldezaModal.GetViewModel(Unit.Default);
                using var opening = modal.OpenUrl.Subscribe(links.Add);
                foreach (var command in new[] { modal.ExploreWeldeza20, modal.OpenMobileAppPage, modal.Back, modal.Dismiss })
                {
                    command.Execute().Subscribe();
                    slides.Add(modal.CurrentSlide);
                }
                context.SetOutput(Unit.Default);
            });
            // The dialog handler is registered before activation so that it is there when the main
            // view asks.
            using var activation = app.OnMain(() => main.Activator.Activate());

            await eventually(async () => (await app.InteractorFactory.Preferences.Get().Execute()).ShownNativeWeldeza20AwarenessNudge ? main : null);
            Assert.Equal(new[] { TryWeldezaModalViewModel.DetailsSlide, TryWeldezaModalViewModel.DetailsSlide, TryWeldezaModalViewModel.HookSlide, TryWeldezaModalViewModel.HookSlide }, slides);
            Assert.Single(links);
        }

        [Fact]
        public async Task UpdateIsCheckedDownloadedAndInstalledOnRestart()
        {
            using var app = await TestContainer.SignedIn();
            var main = app.OnMain(() => app.RootViewModel.Load<MainViewModel>());
            Assert.Equal((0, 0, 1), app.Updates.Asked);
            Assert.False(await app.RootViewModel.IsUpdateAvailable.FirstAsync());

            var preferences = await app.OnMain(() => app.RootViewModel.CogwheelMenuViewModel.CheckForUpdates.Execute()).Timeout(patience);
            Assert.Equal(1, app.Updates.Asked.Checks);
            app.Updates.Status.OnNext(UpdateCheckStatus.InProgress("2.0.0"));
            Assert.Equal(string.Format(Resources.DownloadingVersion0, "2.0.0"), await preferences.LatestVersionText.FirstAsync().Timeout(patience));
            // While a download is in progress, update and restart cannot run.
            Assert.False(await main.UpdateAndRestart.CanExecute.FirstAsync().Timeout(patience));

            app.Updates.Status.OnNext(UpdateCheckStatus.UpdateAvailable("2.0.0"));
            Assert.True(await app.RootViewModel.IsUpdateAvailable.FirstAsync());
            await main.UpdateAndRestart.CanExecute.FirstAsync(can => can).Timeout(patience);
            await app.OnMain(() => main.UpdateAndRestart.Execute()).Timeout(patience);
            Assert.Equal(1, app.Updates.Asked.Restarts);
        }

        [Fact]
        public async Task LaunchAtStartUpFollowsThePreference()
        {
            using var app = await TestContainer.SignedIn();
            var main = app.OnMain(() => app.RootViewModel.Load<MainViewModel>());
            using var mainActivation = app.OnMain(() => main.Activator.Activate());
            // A new account starts with Windows, so the Run entry is written.
            await app.Startup.Saved.FirstAsync(saved => saved).Timeout(patience);

            var preferences = app.OnMain(() => app.RootViewModel.Load<PreferencesWindowViewModel, PreferencesWindowViewModel.Input>(new PreferencesWindowViewModel.Input(true)));
            using var activation = app.OnMain(() => preferences.Activator.Activate());
            // Starting with Windows must read as on before it is turned off, so the save really
            // changes it.
            await eventually(() => app.OnMain(() => preferences.RunAppOnStartup ? preferences : null));
            app.OnMain(() => preferences.RunAppOnStartup = false);
            await app.OnMain(() => Observable.FromAsync(preferences.Save)).Timeout(patience);

            await app.Startup.Saved.FirstAsync(saved => !saved).Timeout(patience);
            Assert.False((await app.InteractorFactory.Preferences.Get().Execute()).RunAppOnStartup);
        }

        [Fact]
        public async Task RunningEntryIsStoppedOnShutdownOnlyWhenAsked()
        {
            using var app = await TestContainer.SignedIn();
            var workspaceId = (await app.InteractorFactory.Workspaces.GetDefault().Execute()).Id;
            var entry = await app.InteractorFactory.TimeEntries.Create(CreateTimeEntryDto.From(workspaceId, "Late work", DateTimeOffset.Now.AddMinutes(-30)),
                TimeEntryStartOrigin.TimerPlayButton).Execute();
            var timer = app.OnMain(() => app.RootViewModel.Load<TimerViewModel, TimerViewModel.Input>(new TimerViewModel.Input(TimerViewModel.VisualMode.Normal)));
            using var activation = app.OnMain(() => timer.Activator.Activate());
            await eventually(() => app.OnMain(() => timer.EditableTimeEntry as EditableTimeEntryViewModel));

            app.Shutdown.SessionEnding.OnNext(Unit.Default);
            // With the preference off, a session end must neither wait nor stop the entry. The
            // second gives a wrong stop time to happen; a null duration means still running.
            await Task.Delay(1000);
            Assert.Equal(0, app.Shutdown.Waits);
            Assert.Null((await app.DatabaseQueryFactory.Entities.GetById<TimeEntry>(entry.Id).Execute()).Duration);

            await app.InteractorFactory.Preferences.Update(new EditPreferencesDto { StopEntryOnShutdown = true }).Execute();
            // The changed preference must be observed before the session ends again.
            await app.InteractorFactory.Preferences.ObserveChanges().Execute().FirstAsync(p => p.StopEntryOnShutdown).Timeout(patience);
            app.Shutdown.SessionEnding.OnNext(Unit.Default);
            await eventually(async () => (await app.DatabaseQueryFactory.Entities.GetById<TimeEntry>(entry.Id).Execute()).Duration.HasValue ? entry : null);
            Assert.Equal(1, app.Shutdown.Waits);
        }

        [Fact]
        public async Task AnalyticsReachTheBatchEndpointAndUnsentOnesAreSentLater()
        {
            using var app = await TestContainer.SignedIn();
            var userId = (await app.DatabaseQueryFactory.User.Get().Execute()).ServerId;
            // Random suffixes keep the names unique, so the batch endpoint's text only matches
            // events sent here.
            var (sent, kept) = ($"sent_{Guid.NewGuid():N}", $"kept_{Guid.NewGuid():N}");
            async System.Threading.Tasks.Task<bool> received(string name)
                => (await new System.Net.Http.HttpClient().GetStringAsync(new Uri(WeldezaApiStandIn.Root, "posthog/batch"))).Contains($"\"{name}\"");
            // What the PostHog analytics provider hands over for each tracked event.
            Task track(string name) => app.InteractorFactory.Analytics.SendPostHogMessage(new PostHogEvent(userId, name, DateTimeOffset.UtcNow, new Dictionary<string, string> { ["os"] = "test" })).Execute();

            await track(sent);
            Assert.True(await received(sent));

            // Offline: the proxy the app is set to use does not answer.
            var proxy = app.LocalSettings.Proxy.CurrentValue;
            // Port 0 makes the OS pick a free port. Stopping the listener leaves that port with
            // nobody behind it, so a proxy pointed at it never answers.
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            var closedPort = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // With the proxy unreachable, the event is expected to stay in the local store of
            // unsent messages instead of reaching the batch endpoint.
            app.LocalSettings.Proxy.Save(new ProxySettings(ProxyMethod.CustomProxy, new ProxyCredentials("127.0.0.1", closedPort, null, null), false));
            await track(kept);
            Assert.False(await received(kept));
            Assert.Contains(await app.DatabaseQueryFactory.Analytics.GetUnsentPostHogMessages().Execute(), message => message.Event.Name == kept);

            // The working proxy is restored before the periodic flush starts, so the first flush
            // can already deliver the kept event.
            app.LocalSettings.Proxy.Save(proxy);
            using var flushing = app.InteractorFactory.Analytics.StartPeriodicPostHogAnalyticsFlush().Execute();
            await eventually(async () => await received(kept) ? app : null);
            // Delivery alone is not enough: the kept message must also leave the unsent store.
            await eventually(async () => (await app.DatabaseQueryFactory.Analytics.GetUnsentPostHogMessages().Execute()).Any(message => message.Event.Name == kept) ? null : app);
        }

        [Fact]
        public async Task QuitFromTheKeyboardIsRecorded()
        {
            using var app = await TestContainer.SignedIn();

            // Only a quit from the keyboard (true) is tracked, so a single KeyboardShortcutEvent
            // is expected.
            app.OnMain(() => app.RootViewModel.OnQuit(false));
            app.OnMain(() => app.RootViewModel.OnQuit(true));

            var quit = Assert.Single(app.Analytics.Tracked.OfType<KeyboardShortcutEvent>());
            Assert.Equal(KeyboardShortcut.Quit, quit.Shortcut);
        }

        [Fact]
        public async Task AboutShowsTheVersionAndWhetherItIsTheLatest()
        {
            using var app = await TestContainer.SignedIn();
            var preferences = app.OnMain(() => app.RootViewModel.Load<PreferencesWindowViewModel, PreferencesWindowViewModel.Input>(new PreferencesWindowViewModel.Input(true)));

            // The version text is the semantic version and the process bitness, separated by a
            // space.
            Assert.Equal($"{app.PlatformInfo.SemanticVersion} {app.PlatformInfo.ProcessBitness}", preferences.VersionText);
            Assert.Equal(Resources.YouAreUpToDate, await preferences.LatestVersionText.FirstAsync().Timeout(patience));
        }

        /// <summary>
        /// The synchronous form runs read on each pass through Task.FromResult. It needs the class
        /// constraint because null is what keeps the polling going.
        /// </summary>
        private static async System.Threading.Tasks.Task<T> eventually<T>(Func<T> read) where T : class
            => await eventually(() => System.Threading.Tasks.Task.FromResult(read()));

        /// <summary>
        /// Polls read every 100 ms until it gives a non-null value, and fails once patience has run
        /// out. Null always means "not yet", so callers turn a condition into "cond ? someObject :
        /// null". The deadline is only checked after a null read, so at least one read always
        /// happens. One more read can land up to 100 ms past the deadline before the assertion
        /// fails. An exception from read is never retried; it ends the wait at once.
        /// </summary>
        private static async System.Threading.Tasks.Task<T> eventually<T>(Func<System.Threading.Tasks.Task<T>> read) where T : class
        {
            var deadline = DateTime.UtcNow + patience;
            while (true)
            {
                if (await read() is T value)
                    return value;
                Assert.True(DateTime.UtcNow < deadline, "The expected state was not reached in time.");
                await Task.Delay(100);
            }
        }
    }
}
