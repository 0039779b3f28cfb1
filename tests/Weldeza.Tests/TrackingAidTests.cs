using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using ReactiveUI;
using Weldeza.Core.Analytics;
using Weldeza.Core.Conversions;
using Weldeza.Core.Desktop.UI.CalendarUI;
using Weldeza.Core.Desktop.UI.DropDowns;
using Weldeza.Core.Desktop.UI.Models;
using Weldeza.Core.Desktop.UI.ViewModels;
using Weldeza.Core.Desktop.UI.ViewModels.DropDowns.Description;
using Weldeza.Networking.Network;
using ReactiveUI.Validation.States;
using Weldeza.Shared;
using Microsoft.Reactive.Testing;
using Weldeza.Core.Services;
using Weldeza.Core.Services.Autotracking;
using Weldeza.Shared.Models.Pomodoro;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Autotracking;
using Weldeza.Core.Desktop.UI.ViewModels.Autotracking;
using Weldeza.Shared.Models.Sync;
using Weldeza.Core.Desktop.UI.ViewModels.Controls;
using Weldeza.Core.Desktop.UI.TimeEntryGrouping;
using Weldeza.Shared.Models.Analytics;
using Weldeza.Shared.Models.DTO;
using Xunit;
using TestContainer = Weldeza.Tests.DesktopUiTests.TestContainer;

namespace Weldeza.Tests
{
    /// <summary>
    /// The tracking aids and the calendar, each driven from the view model its window binds, as
    /// RootViewModel creates it, down to the SQLite file and the API stand-in.
    /// </summary>
    public sealed class TrackingAidTests
    {
        [Fact]
        public async Task AutocompleteFillsTheDraftFromAnEarlierEntry()
        {
            using var app = await TestContainer.SignedIn();
            var workspaceId = (await app.InteractorFactory.Workspaces.GetDefault().Execute()).Id;
            var project = (await app.InteractorFactory.Projects.Create(new CreateProjectDto { Name = "Website", Color = "#06aaf5", WorkspaceId = workspaceId }).Execute()).Select(created => created, _ => null);
            // Two of the three descriptions begin with "Write"; only "Write the report" has a
            // project.
            foreach (var (description, projectId) in new[] { ("Write the report", (long?)project.Id), ("Write tests", null), ("Read mail", null) })
                await app.InteractorFactory.TimeEntries.Create(CreateTimeEntryDto.From(workspaceId, description, DateTimeOffset.Now.AddHours(-3),
                    projectId: projectId, duration: TimeSpan.FromMinutes(10)), TimeEntryStartOrigin.ManualModeAddButton).Execute();

            var timer = app.OnMain(() => app.RootViewModel.Load<TimerViewModel, TimerViewModel.Input>(new TimerViewModel.Input(TimerViewModel.VisualMode.Normal)));
            using var timerActivation = app.OnMain(() => timer.Activator.Activate());
            var draft = Assert.IsType<NonRunningTimerViewModel>(timer.EditableTimeEntry);
            var dropDown = draft.DescriptionDropDown;
            using var dropDownActivation = app.OnMain(() => dropDown.Activator.Activate());

            // Focus opens the drop-down, typing narrows it.
            app.OnMain(() => dropDown.TryOpeningDropDown.Accept());
            app.OnMain(() => draft.DescriptionUserInput.Accept("Write"));
            var suggestions = await dropDown.Results
                .Select(items => items.OfType<SuggestionsModeTimeEntryViewModel>().Select(item => item.Description).OrderBy(d => d).ToArray())
                .Until(found => found.Length == 2);
            Assert.Equal(new[] { "Write tests", "Write the report" }, suggestions);

            // A text nothing matches closes it.
            app.OnMain(() => draft.DescriptionUserInput.Accept("Zebra"));
            await dropDown.IsDropDownOpen.Until(isOpen => !isOpen);

            app.OnMain(() => draft.DescriptionUserInput.Accept("Write the"));
            // The drop-down closed on "Zebra", so it is opened again.
            app.OnMain(() => dropDown.TryOpeningDropDown.Accept());
            await dropDown.IsDropDownOpen.Until(isOpen => isOpen);
            await dropDown.Results.Until(items => items.OfType<SuggestionsModeTimeEntryViewModel>().Count() == 1);
            // Down focuses the single suggestion and Select applies it, project included.
            app.OnMain(() => dropDown.KeyPressed.Accept(DropDownKeyboardOperation.Down));
            await dropDown.HasFocusedItem.Until(hasFocus => hasFocus);
            app.OnMain(() => dropDown.KeyPressed.Accept(DropDownKeyboardOperation.Select));
            await draft.WhenAnyValue(vm => vm.ProjectName).Until(name => name == "Website");
            Assert.Equal("Write the report", draft.Description.Value);

            await app.OnMain(() => timer.Start.Execute(TimeEntryStartOrigin.TimerPlayButton));
            var running = await app.InteractorFactory.TimeEntries.ObserveRunningTimeEntry().Execute().Until(entry => entry != null);
            Assert.Equal(("Write the report", project.Id), (running.Description, running.ProjectId));
        }

        [Fact]
        public async Task FavouritesArePinnedStartedAndRemoved()
        {
            using var app = await TestContainer.SignedIn();
            var favorites = app.OnMain(() => app.RootViewModel.Load<FavoritesViewModel>());
            using var activation = app.OnMain(() => favorites.Activator.Activate());
            CreateFavoriteViewModel dialog = null;
            using var dialogHandler = favorites.CreateFavoriteDialog.RegisterHandler(context =>
            {
                dialog = favorites.CreateFavoriteDialog.GetViewModel(context.Input);
                context.SetOutput(Unit.Default);
            });

            // Adds one favourite and returns its id together with the dialog's validation state
            // afterwards.
            async System.Threading.Tasks.Task<(long? id, IValidationState state)> add(string description)
            {
                await app.OnMain(() => favorites.AddFavorite.Execute());
                using var dialogActivation = app.OnMain(() => dialog.Activator.Activate());
                app.OnMain(() => dialog.Description = description);
                await dialog.CreateFavorite.CanExecute.Until(can => can);
                var id = await app.OnMain(() => dialog.CreateFavorite.Execute());
                // Takes the current validation state as it stands.
                return (id, await dialog.FavoriteValidation.ValidationChanged.Until(_ => true));
            }
            Assert.NotNull((await add("Standup")).id);
            Assert.NotNull((await add("Code review")).id);
            // A second "Standup" is turned down: no id, and the already-exists message.
            var duplicate = await add("Standup");
            Assert.Null(duplicate.id);
            Assert.Equal(new[] { Resources.FavoriteAlreadyExists }, duplicate.state.Text);

            var pills = await favorites.Favorites.Until(list => list.Count == 2);
            var standup = pills.Single(pill => pill.GetFormattedDescription(new Color(0, 0, 0)) == "Standup");
            await app.OnMain(() => standup.Start.Execute(TimeEntryStartOrigin.FavoriteClick));
            var running = await app.InteractorFactory.TimeEntries.ObserveRunningTimeEntry().Execute().Until(entry => entry != null);
            Assert.Equal("Standup", running.Description);

            await app.OnMain(() => standup.RemoveFavorite.Execute());
            var left = await favorites.Favorites.Until(list => list.Count == 1);
            Assert.Equal("Code review", left.Single().GetFormattedDescription(new Color(0, 0, 0)));
            await app.Synced();
            Assert.Equal(new[] { "Code review" }, (await app.OnServer()).Favorites.Select(favorite => favorite.Description));
        }

        [Fact]
        public async Task GoalsAreCreatedEditedReportedAndDeleted()
        {
            using var app = await TestContainer.SignedIn();
            var goals = app.OnMain(() => app.RootViewModel.Load<GoalsViewModel>());
            using var activation = app.OnMain(() => goals.Activator.Activate());
            EditGoalViewModel dialog = null;
            using var createHandler = goals.CreateGoalDialog.RegisterHandler(context =>
            {
                dialog = goals.CreateGoalDialog.GetViewModel(context.Input);
                context.SetOutput(Unit.Default);
            });

            async System.Threading.Tasks.Task<long?> save(Func<System.Threading.Tasks.Task> open, string name, double? hours)
            {
                await open();
                using var dialogActivation = app.OnMain(() => dialog.Activator.Activate());
                app.OnMain(() => { dialog.Name = name; dialog.DurationInHours = hours; });
                // The first CanExecute value decides the outcome. A blank name such as "  " leaves
                // Save disabled and yields null.
                if (!await dialog.SaveGoal.CanExecute.Until(_ => true))
                    return null;
                return await app.OnMain(() => dialog.SaveGoal.Execute());
            }
            Func<System.Threading.Tasks.Task> add = async () => await app.OnMain(() => goals.AddGoal.Execute());
            Assert.NotNull(await save(add, "Read", 1));
            Assert.NotNull(await save(add, "Exercise", 0.5));
            Assert.Null(await save(add, "  ", 2));
            await app.Shown(goals.Goals).Until(list => list.Count == 2);
            // Progress is time tracked against the target, so 0.5 hours shows as 0:30:00.
            Assert.Equal(new[] { ("Read", "0:00:00 / 1:00:00"), ("Exercise", "0:00:00 / 0:30:00") },
                goals.Goals.Select(goal => (goal.Name, goal.ProgressText)));

            var read = goals.Goals.First();
            using var editHandler = read.EditGoalDialog.RegisterHandler(context =>
            {
                dialog = read.EditGoalDialog.GetViewModel(context.Input);
                context.SetOutput(Unit.Default);
            });
            // The edit handler points dialog at the edit view model, so save fills that dialog
            // instead.
            Assert.NotNull(await save(async () => await app.OnMain(() => read.EditGoal.Execute()), "Read books", 2));
            await app.Shown(goals.Goals).Until(list => list.Any(goal => goal.Name == "Read books" && goal.ProgressText == "0:00:00 / 2:00:00"));

            await app.Synced();
            Assert.Equal(new[] { "Exercise", "Read books" }, (await app.OnServer()).Goals.Select(goal => goal.Name).OrderBy(name => name));
            var readBooks = goals.Goals.Single(goal => goal.Name == "Read books");
            Assert.Contains("/reports/", await app.OnMain(() => readBooks.ViewReports.Execute()));

            // Answering true confirms the deletion.
            using var deleteHandler = readBooks.DeleteGoalDialog.RegisterHandler(context => context.SetOutput(true));
            await app.OnMain(() => readBooks.DeleteGoal.Execute());
            await app.Shown(goals.Goals).Until(list => list.Count == 1 && list.Single().Name == "Exercise");

            // The server closes a day on which "Exercise" was met: the main screen celebrates it once,
            // and its Done acknowledges it on the server.
            var exercise = await Observable.Interval(TimeSpan.FromMilliseconds(100)).SelectMany(_ => app.DatabaseQueryFactory.Goals.Get().Execute())
                .Select(list => list.SingleOrDefault(goal => goal.Name == "Exercise" && goal.ServerId != null)).Until(goal => goal != null);
            var main = app.OnMain(() => app.RootViewModel.Load<MainViewModel>());
            var celebrated = new System.Collections.Generic.List<string>();
            using var celebration = main.GoalAchievementDialog.RegisterHandler(async context =>
            {
                celebrated.Add(context.Input.Name);
                await main.GoalAchievementDialog.GetViewModel(context.Input).Done.Execute();
                context.SetOutput(Unit.Default);
            });
            using var mainActivation = app.OnMain(() => main.Activator.Activate());
            await app.ChangeOnServer("goals", exercise.ServerId.Value,
                new Newtonsoft.Json.Linq.JObject { ["last_completed_recurrence_end_date"] = DateTime.UtcNow.Date.AddDays(-1).ToString("o") });
            await app.Synced();
            // Polls the server every 200 ms until the goal records that it was notified.
            await Observable.Interval(TimeSpan.FromMilliseconds(200)).SelectMany(_ => app.OnServer())
                .Until(server => server.Goals.Single(goal => goal.Name == "Exercise").LastNotifiedAt != null);
            // A further sync must not raise the celebration again.
            await app.Synced();
            Assert.Equal(new[] { "Exercise" }, app.OnMain(() => celebrated.ToArray()));
        }

        [Fact]
        public async Task PomodoroRunsAFocusSessionAndABreak()
        {
            var clock = new TestScheduler();
            // A TestScheduler starts at tick zero; moving it to now makes clock.Now a real UTC
            // time that the entries below can start from.
            clock.AdvanceTo(DateTimeOffset.UtcNow.Ticks);
            using var app = await TestContainer.SignedIn(clock);
            await app.InteractorFactory.Preferences.Update(new EditPreferencesDto { PomodoroEnabled = true, PomodoroCountdownTimer = false,
                PomodoroAutoStartBreak = true, PomodoroTrackBreaksAsTimeEntries = true, PomodoroShowNotifications = true }).Execute();
            var workspaceId = (await app.InteractorFactory.Workspaces.GetDefault().Execute()).Id;
            var email = await app.InteractorFactory.TimeEntries.Create(CreateTimeEntryDto.From(workspaceId, "Email", clock.Now.AddMinutes(-5)), TimeEntryStartOrigin.TimerPlayButton).Execute();

            var main = app.OnMain(() => app.RootViewModel.Load<MainViewModel>());
            var pomodoro = main.Tabs.OfType<PomodoroViewModel>().Single();
            using var activation = app.OnMain(() => pomodoro.Activator.Activate());
            await pomodoro.WhenAnyValue(vm => vm.IsHidden).Until(isHidden => !isHidden);
            var notifications = new System.Collections.Generic.List<PomodoroNotificationMessage>();
            using var notified = main.TriggerPomodoroNotification.Subscribe(notifications.Add);

            // Starting while an entry runs asks first; a "no" leaves the entry running.
            await app.InteractorFactory.TimeEntries.ObserveRunningTimeEntry(false).Execute().Until(entry => entry != null);
            var answer = false;
            // The handler reads answer when the dialog is raised, so setting it to true below
            // changes the next reply.
            using var confirmation = pomodoro.PomodoroStartNewSessionConfirmationDialog.RegisterHandler(context => context.SetOutput(answer));
            await app.OnMain(() => pomodoro.StartFocus.Execute());
            // Refusing leaves the session idle, and the email entry keeps running.
            Assert.Equal(PomodoroState.FocusIdle, await pomodoro.CurrentState.Until(_ => true));
            answer = true;
            await app.OnMain(() => pomodoro.StartFocus.Execute());
            await pomodoro.CurrentState.Until(state => state == PomodoroState.Focus);
            // The focus session runs an empty entry in the default workspace, stopped at 25 minutes when the break starts.
            var focusEntry = await app.InteractorFactory.TimeEntries.ObserveRunningTimeEntry().Execute().Until(entry => entry != null && entry.Id != email.Id);
            Assert.Equal((workspaceId, ""), (focusEntry.WorkspaceId, focusEntry.Description));

            // Advanced on the main loop, because TestScheduler runs whatever comes due on the
            // thread that advances it.
            app.OnMain(() => clock.AdvanceBy(TimeSpan.FromMinutes(10).Ticks));
            // With ProgressTime at 10 of the 25 focus minutes, 60 % here is the 15 of 25 still to
            // run.
            Assert.InRange(await pomodoro.ProgressPercentage.Until(percentage => percentage < 100), 59.5, 60.5);
            Assert.Equal(10, (await pomodoro.ProgressTime.Until(_ => true)).TotalMinutes, 0.05);

            // The focus session ends on its own: a balloon, and the break is tracked.
            app.OnMain(() => clock.AdvanceBy(TimeSpan.FromMinutes(15).Ticks + TimeSpan.TicksPerSecond));
            Assert.Equal(PomodoroState.Break, await pomodoro.CurrentState.Until(_ => true));
            var breakEntry = await app.InteractorFactory.TimeEntries.ObserveRunningTimeEntry().Execute().Until(entry => entry != null && entry.Id != focusEntry.Id);
            Assert.Equal((PomodoroBreakTimeEntrySettings.Description, PomodoroBreakTimeEntrySettings.TagName), (breakEntry.Description, breakEntry.Tags.Single().Name));
            // Exactly one balloon, for the focus session that ended, with its full 25 minutes.
            Assert.Equal((PomodoroSessionType.Focus, TimeSpan.FromMinutes(25)), (notifications.Single().SessionType, notifications.Single().Duration));

            app.OnMain(() => clock.AdvanceBy(TimeSpan.FromMinutes(2).Ticks));
            Assert.True(await app.OnMain(() => pomodoro.StopSession.Execute()));
            await pomodoro.CurrentState.Until(state => state == PomodoroState.FocusIdle);
            var entries = await app.InteractorFactory.TimeEntries.ObserveAllTimeEntriesVisibleToUser().Execute()
                .Until(all => all.Any(entry => entry.Id == breakEntry.Id && entry.Duration.HasValue));
            // Both durations are allowed one second either way: 120 seconds for the break and 1
            // 500 for the focus entry.
            Assert.Equal(TimeSpan.FromMinutes(2).TotalSeconds, entries.Single(entry => entry.Id == breakEntry.Id).Duration.Value, tolerance: 1);
            Assert.Equal(TimeSpan.FromMinutes(25).TotalSeconds, entries.Single(entry => entry.Id == focusEntry.Id).Duration.Value, tolerance: 1);
            // The entry that ran before the focus session keeps the five minutes it ran.
            Assert.Equal(TimeSpan.FromMinutes(5).TotalSeconds, entries.Single(entry => entry.Id == email.Id).Duration.Value, tolerance: 1);
        }

        [Fact]
        public async Task AutotrackingRulesAreAddedEditedRemovedAndSaved()
        {
            using var app = await TestContainer.SignedIn();
            var preferences = app.OnMain(() => app.RootViewModel.Load<PreferencesWindowViewModel, PreferencesWindowViewModel.Input>(new PreferencesWindowViewModel.Input(true)));
            using var activation = app.OnMain(() => preferences.Activator.Activate());
            var autotracking = preferences.AutotrackingViewModel;
            app.OnMain(() => autotracking.IsEnabled = true);
            // Turning it on reloads the stored rules; a rule is added once that reload has read them.
            await app.AutotrackingService.RefreshAutotrackingRules();

            async System.Threading.Tasks.Task<AutotrackingRuleEditorViewModel> open(AutotrackingRuleEditorViewModelInput input, bool edit = false)
            {
                var editor = await app.OnMain(() => (edit ? autotracking.Edit : autotracking.Add).Execute(input));
                app.OnMain(() => editor.Activator.Activate());
                return editor;
            }

            var keywordEditor = await open(new AutotrackingRuleEditorViewModelInput());
            app.OnMain(() => keywordEditor.RuleType.Accept(AutotrackingRuleType.AppTitleKeyword));
            // Choosing a type replaces RuleViewModel, so the editor is waited on for the keyword
            // rule.
            var keyword = (AppTitleKeywordRuleViewModel)await keywordEditor.WhenAnyValue(vm => vm.RuleViewModel).Until(rule => rule is AppTitleKeywordRuleViewModel);
            app.OnMain(() => { keyword.Keyword.Set("Visual Studio"); keywordEditor.Description = "Coding"; });
            await keywordEditor.Save.CanExecute.Until(can => can);
            await app.OnMain(() => keywordEditor.Save.Execute());

            var timeEditor = await open(new AutotrackingRuleEditorViewModelInput());
            // No type is chosen here; the editor is waited on until it shows an at-time rule.
            var atTime = (AtSpecificTimeRuleViewModel)await timeEditor.WhenAnyValue(vm => vm.RuleViewModel).Until(rule => rule is AtSpecificTimeRuleViewModel);
            app.OnMain(() =>
            {
                atTime.TimeOfDayUserInput.Accept("9:30");
                atTime.WeekDays.Accept(WeekDaysCollection.Default);
                atTime.IsRunning = false;
                // "a quarter" is not a duration the field takes, so Save stays disabled.
                atTime.DurationUserInput.Accept("a quarter");
                timeEditor.Description = "Standup";
            });
            // The first CanExecute value shows it disabled.
            Assert.False(await timeEditor.Save.CanExecute.Until(_ => true));
            app.OnMain(() => atTime.DurationUserInput.Accept("15m"));
            await timeEditor.Save.CanExecute.Until(can => can);
            await app.OnMain(() => timeEditor.Save.Execute());
            Assert.Equal(new[] { "Coding", "Standup" }, autotracking.RulesViewModels.Select(rule => rule.Rule.Description));

            var coding = await open(new AutotrackingRuleEditorViewModelInput(autotracking.RulesViewModels[0]), edit: true);
            app.OnMain(() => coding.Description = "Programming");
            await app.OnMain(() => coding.Save.Execute());
            var standup = await open(new AutotrackingRuleEditorViewModelInput(autotracking.RulesViewModels[1]), edit: true);
            using var confirm = standup.RemoveAutotrackingRuleDialog.RegisterHandler(context => context.SetOutput(true));
            // The removal was confirmed, so Remove returns true and the rule leaves the list.
            Assert.True(await app.OnMain(() => standup.Remove.Execute()));
            var shown = Assert.Single(autotracking.RulesViewModels);
            Assert.Equal(("Programming", "Visual Studio"), (shown.Rule.Description, ((AppTitleKeywordRule)shown.Rule).Keyword));

            await app.OnMain(() => preferences.Save());
            // Reads the rules back from storage, so the check below sees what Save wrote.
            await app.AutotrackingService.RefreshAutotrackingRules();
            var stored = Assert.IsType<AppTitleKeywordRule>(Assert.Single(app.AutotrackingService.Rules));
            Assert.Equal(("Programming", "Visual Studio"), (stored.Description, stored.Keyword));
            Assert.True((await app.InteractorFactory.Preferences.Get().Execute()).AutotrackingEnabled);
            await app.Synced();
            var onTheServer = (await app.OnServer()).Preferences;
            Assert.True(onTheServer.AutotrackingEnabled);
            Assert.Equal("Programming", Assert.Single(onTheServer.AutotrackingRules).Description);
        }

        [Fact]
        public async Task AutotrackingStartsEntriesWhenAWindowMatchesOrTheTimeComes()
        {
            var clock = new TestScheduler();
            // The clock is put at the start of the current local hour, in UTC ticks. Ten minutes
            // on is still the same hour, so the rule's week day is always today's.
            clock.AdvanceTo(DateTimeOffset.Now.Date.AddHours(DateTimeOffset.Now.Hour).ToUniversalTime().Ticks);
            using var app = await TestContainer.SignedIn(clock);
            var standupAt = clock.Now.ToLocalTime().AddMinutes(10);
            // As the preferences window saves them.
            await app.InteractorFactory.Autotracking.UpdateAutotrackingRules(new AutotrackingRule[]
            {
                new AppTitleKeywordRule(0, "Visual Studio", AutotrackingKeywordMode.Contains) { Description = "Coding", StartWithoutConfirmation = true },
                new AppTitleKeywordRule(0, "figma design", AutotrackingKeywordMode.AllWords) { Description = "Design" },
                new AtSpecificTimeRule(0, standupAt.TimeOfDay, WeekDaysCollection.Parse(standupAt.DayOfWeek.ToString()), TimeSpan.FromMinutes(15))
                    { Description = "Standup", StartWithoutConfirmation = true }
            }).Execute();
            await app.InteractorFactory.Preferences.Update(new EditPreferencesDto { AutotrackingEnabled = true, AutotrackingRulesUpdated = true }).Execute();

            var main = app.OnMain(() => app.RootViewModel.Load<MainViewModel>());
            // Windows are pushed only after the service has read its rules and settings.
            await app.AutotrackingService.IsInitialized.Until(_ => true);
            var running = app.InteractorFactory.TimeEntries.ObserveRunningTimeEntry().Execute();

            // Nothing in this title matches any rule, so only the next window starts an entry.
            app.ForegroundWindow.OnNext(new WindowInfo("outlook.exe", "Inbox - Mail", null));
            app.ForegroundWindow.OnNext(new WindowInfo("devenv.exe", "Program.cs - Visual Studio", null));
            // Coding is marked to start without confirmation, so it runs straight away.
            Assert.Equal("Coding", (await running.Until(entry => entry != null)).Description);

            // The wait is set up before the window changes, so the confirmation it raises cannot
            // be missed.
            var balloon = main.TriggerAutotrackingCreateTimeEntryConfirmation.Until(_ => true);
            app.ForegroundWindow.OnNext(new WindowInfo("figma.exe", "Home - Design in Figma", null));
            var asked = await balloon;
            Assert.Equal("Design", asked.CreationRequest.Description);
            // Design asks first; accepting it starts the entry.
            asked.ReportResult(true);
            Assert.Equal("Design", (await running.Until(entry => entry?.Description == "Design")).Description);

            // Ten minutes and a second passes the standup time set ten minutes after the clock's
            // start.
            app.OnMain(() => clock.AdvanceBy(TimeSpan.FromMinutes(10).Ticks + TimeSpan.TicksPerSecond));
            var all = await app.InteractorFactory.TimeEntries.ObserveAllTimeEntriesVisibleToUser().Execute()
                .Until(entries => entries.Any(entry => entry.Description == "Standup"));
            var standup = all.Single(entry => entry.Description == "Standup");
            // Starts are compared in whole minutes since the epoch. The duration is 15 × 60 = 900
            // seconds.
            Assert.Equal((standupAt.ToUnixTimeSeconds() / 60, 15 * 60L), (standup.Start.ToUnixTimeSeconds() / 60, standup.Duration));
            Assert.Equal(new[] { "Coding", "Design", "Standup" }, all.Select(entry => entry.Description).OrderBy(d => d));
        }

        [Fact]
        public async Task IdleTimeIsDiscardedFromTheRunningEntry()
        {
            var clock = new TestScheduler();
            clock.AdvanceTo(DateTimeOffset.UtcNow.Ticks);
            using var app = await TestContainer.SignedIn(clock);
            // Idle periods shorter than five minutes raise no notice.
            await app.InteractorFactory.Preferences.Update(new EditPreferencesDto { IdleDetectionEnabled = true, IdleDetectionIntervalInMinutes = 5 }).Execute();
            var workspaceId = (await app.InteractorFactory.Workspaces.GetDefault().Execute()).Id;
            var report = await app.InteractorFactory.TimeEntries.Create(CreateTimeEntryDto.From(workspaceId, "Report", clock.Now.AddMinutes(-10)), TimeEntryStartOrigin.TimerPlayButton).Execute();
            var main = app.OnMain(() => app.RootViewModel.Load<MainViewModel>());
            var shown = new System.Collections.Generic.List<IdleNotificationViewModel>();
            using var notifications = main.ShowIdleNotification.Subscribe(shown.Add);
            // The platform reports idle time from start-up on; here it starts once the service has the
            // running entry and the settings.
            await app.InteractorFactory.TimeEntries.ObserveRunningTimeEntry(true).Execute().Until(entry => entry != null);
            await app.InteractorFactory.Preferences.ObserveChanges().Execute().Until(preferences => preferences.IdleDetectionSettings.Enabled);

            async System.Threading.Tasks.Task<IdleNotificationViewModel> idleFor(TimeSpan idle, bool expected = true, TimeSpan idleBefore = default)
            {
                var count = shown.Count;
                app.OnMain(() => clock.AdvanceBy(idle.Ticks));
                // Reports the whole idle span, earlier idle time included, and then zero. With
                // idleBefore 3 and idle 6 minutes that is 540 seconds.
                app.IdleSeconds.OnNext((long)(idleBefore + idle).TotalSeconds);
                app.IdleSeconds.OnNext(0);
                // Polls every 50 ms for a new notice, up to 20 000 ms when one is expected and
                // only 1 000 ms when none is. An absent notice cannot be awaited, so that short
                // window is what the test accepts as "none".
                for (var waited = 0; shown.Count == count && waited < (expected ? 20000 : 1000); waited += 50)
                    await Task.Delay(50);
                return shown.Count > count ? shown.Last() : null;
            }
            // A short pause, under the five minutes, asks nothing.
            Assert.Null(await idleFor(TimeSpan.FromMinutes(2), expected: false));

            var first = await idleFor(TimeSpan.FromMinutes(20));
            Assert.Equal((report.Id, TimeSpan.FromMinutes(20)), (first.RunningEntry.Id, first.IdleTime));
            await app.OnMain(() => first.DiscardAndContinue.Execute());
            // The idle service's own stream of the running entry, so the next idle period meets the continued entry.
            var continued = await app.InteractorFactory.TimeEntries.ObserveRunningTimeEntry(true).Execute().Until(entry => entry != null && entry.Id != report.Id);
            // The continued entry starts at the discard, the clock not having moved since.
            Assert.Equal(("Report", clock.Now.ToUnixTimeSeconds()), (continued.Description, continued.Start.ToUnixTimeSeconds()));

            // Idle since before the continued entry began: the notice counts from the entry's start.
            var second = await idleFor(TimeSpan.FromMinutes(6), idleBefore: TimeSpan.FromMinutes(3));
            // Within one second of the continued entry's start, not the earlier idle start.
            Assert.Equal(continued.Start.UtcDateTime, second.IdleSince.UtcDateTime, TimeSpan.FromSeconds(1));
            // The command ends once the trimmed entry is stored.
            await app.OnMain(() => second.DiscardTime.Execute());
            var stored = await app.DatabaseQueryFactory.TimeEntries.GetAllVisible().Execute();
            // Report began 10 minutes before the clock's start and the clock then moved 2 and 20
            // minutes, so it had run 32 minutes at the discard. Dropping the 20 idle minutes
            // leaves 12, which is 720 seconds.
            Assert.Equal(12 * 60L, stored.Single(entry => entry.Id == report.Id).Duration);
            // The continued entry started at the discard, and its whole 6 minutes since then were
            // idle and discarded, which leaves 0.
            Assert.Equal(0L, stored.Single(entry => entry.Id == continued.Id).Duration);
        }

        [Fact]
        public async Task RemindersToTrackComeWhileNothingRunsWithinTheHours()
        {
            // A morning that has passed, so the clock never runs ahead of the server.
            var morning = DateTime.Today.AddDays(DateTime.Now.Hour < 12 ? -1 : 0).AddHours(10);
            var clock = new TestScheduler();
            clock.AdvanceTo(new DateTimeOffset(morning).UtcTicks);
            using var app = await TestContainer.SignedIn(clock);
            var main = app.OnMain(() => app.RootViewModel.Load<MainViewModel>());
            var reminders = new System.Collections.Generic.List<DateTimeOffset>();
            using var popups = main.TriggerReminderPopup.Subscribe(reminders.Add);

            var preferences = app.OnMain(() => app.RootViewModel.Load<PreferencesWindowViewModel, PreferencesWindowViewModel.Input>(new PreferencesWindowViewModel.Input(true)));
            using (app.OnMain(() => preferences.Activator.Activate()))
            {
                await preferences.WhenAnyValue(vm => vm.ReminderFrom).Until(from => !string.IsNullOrEmpty(from));
                app.OnMain(() =>
                {
                    preferences.ReminderEnabled = true;
                    preferences.ReminderInterval = 30;
                    preferences.ReminderDays = WeekDaysCollection.Parse(morning.DayOfWeek.ToString());
                    preferences.ReminderFrom = "8:00";
                    // Minute 70 does not parse, so Save stores nothing and reminders stay off.
                    preferences.ReminderTo = "11:70";
                });
                Assert.Empty(await app.OnMain(() => preferences.Save()));
                Assert.False((await app.InteractorFactory.Preferences.Get().Execute()).ReminderSettings.Enabled);
                app.OnMain(() => preferences.ReminderTo = "11:00");
                // With a valid end time, Save reports the reminder group as changed.
                Assert.Contains(SettingsGroup.Reminder, await app.OnMain(() => preferences.Save()));
            }
            var settings = (await app.InteractorFactory.Preferences.Get().Execute()).ReminderSettings;
            Assert.True(settings.Enabled && settings.Interval == 30);

            // 31 minutes passes the 30-minute interval, so the reminder comes at 10:30.
            app.OnMain(() => clock.AdvanceBy(TimeSpan.FromMinutes(31).Ticks));
            // Polls the list every 50 ms; WaitAsync fails the test after 20 seconds without a
            // reminder.
            await System.Threading.Tasks.Task.Run(async () => { while (reminders.Count == 0) await Task.Delay(50); }).WaitAsync(TimeSpan.FromSeconds(20));
            // Matched to within two seconds of 10:30 local time.
            Assert.Equal(morning.AddMinutes(30), Assert.Single(reminders).LocalDateTime, TimeSpan.FromSeconds(2));

            // Nothing while an entry runs, nor after the hours.
            var workspaceId = (await app.InteractorFactory.Workspaces.GetDefault().Execute()).Id;
            await app.InteractorFactory.TimeEntries.Create(CreateTimeEntryDto.From(workspaceId, "Plan", clock.Now), TimeEntryStartOrigin.TimerPlayButton).Execute();
            await app.InteractorFactory.TimeEntries.ObserveAllTimeEntriesVisibleToUser(false).Execute().Until(all => all.Any(entry => entry.Description == "Plan"));
            // The entry runs for 40 minutes, to 11:11, which is past the 11:00 end, so the stop is
            // followed only by time outside the hours.
            app.OnMain(() => clock.AdvanceBy(TimeSpan.FromMinutes(40).Ticks));
            await app.InteractorFactory.TimeEntries.StopRunningTimeEntry(TimeEntryStopOrigin.Manual).Execute();
            await app.InteractorFactory.TimeEntries.ObserveAllTimeEntriesVisibleToUser(false).Execute().Until(all => all.All(entry => entry.Duration.HasValue));
            // After 90 more minutes it is 12:41, and no second reminder may come.
            app.OnMain(() => clock.AdvanceBy(TimeSpan.FromMinutes(90).Ticks));
            // A fixed wait, since a reminder that never comes cannot be awaited.
            await Task.Delay(500);
            Assert.Single(reminders);
        }

        [Fact]
        public async Task CalendarLaysOutBlocksAndGapsAndEditsByDragging()
        {
            using var app = await TestContainer.SignedIn();
            var day = DateTime.Today.AddDays(-1);
            var workspaceId = (await app.InteractorFactory.Workspaces.GetDefault().Execute()).Id;
            foreach (var (description, at, minutes) in new[] { ("Design", 9.0, 60), ("Review", 9.5, 60), ("Lunch", 12.0, 45) })
                await app.InteractorFactory.TimeEntries.Create(CreateTimeEntryDto.From(workspaceId, description, new DateTimeOffset(day.AddHours(at)),
                    duration: TimeSpan.FromMinutes(minutes)), TimeEntryStartOrigin.ManualModeAddButton).Execute();

            var calendar = app.OnMain(() => app.RootViewModel.Load<CalendarViewModel>());
            using var activation = app.OnMain(() => calendar.Activator.Activate());
            var edited = new System.Collections.Generic.List<string>();
            using var editor = calendar.OpenEditDialog.RegisterHandler(context => { edited.Add(context.Input.TimeEntryToEdit.Description); context.SetOutput(Unit.Default); });
            app.OnMain(() => calendar.SelectedDate.Accept(day));
            // Offsets and heights are divided by this pixel height to give hours.
            var hour = await calendar.HourHeight.Until(_ => true);
            TimeEntryBlockViewModel block(string description) => app.OnMain(() => calendar.TimeEntries.SingleOrDefault(b => b.Description == description));

            // The overlapping pair stands side by side (lunch is 22 pixels high); the free stretch before lunch is a gap.
            // The list may first show a layout of fewer entries, replaced block by block.
            var laidOut = new[] { ("Design", 9.0, 1.0, 0), ("Review", 9.5, 1.0, 1), ("Lunch", 12.0, 22 / hour, 0) };
            await app.Shown(calendar.TimeEntries).Select(list => list.Select(b => (b.Description, b.VerticalOffset / hour, b.Height / hour, b.ColumnIndex)).OrderBy(b => b.Item2))
                .Until(list => list.SequenceEqual(laidOut));
            await calendar.WhenAnyValue(c => c.TimeEntriesColumnsCount).Until(columns => columns == 2);
            // Review ends at 10.5 and lunch starts at 12, so the gap spans 1.5 hours, inset one
            // pixel at the top and two in all.
            await app.Shown(calendar.Gaps).Until(gaps => gaps.Count == 1 && (gaps[0].VerticalOffset, gaps[0].Height) == (10.5 * hour + 1, 1.5 * hour - 2));

            // Review now starts where design ends; lunch is dragged to one o'clock and keeps its 45 minutes.
            var review = block("Review");
            // Review now starts at 10:00, where design ends. Its end stays at 10:30, so it lasts
            // 30 minutes.
            await app.OnMain(() => calendar.ChangeLastTimeEntryStartCommand.Execute(review));
            await app.Shown(calendar.TimeEntries).Until(list => list.Any(b => b.Description == "Review" && b.VerticalOffset == 10 * hour));
            var lunch = block("Lunch");
            await app.OnMain(() => calendar.ChangeLastTimeEntryStartCommand.Execute(lunch)); // overlaps nothing: left as it is
            // The drag moves the block to 13:00, and the save then applies it as a new start time.
            app.OnMain(() => { lunch.DragMove(13 * hour); lunch.SaveDurationChange(TimeEntryChangeElement.StartTime); });
            await app.Shown(calendar.TimeEntries).Until(list => list.Any(b => b.Description == "Lunch" && b.VerticalOffset == 13 * hour));

            // The gap fills, and a drag over the afternoon makes an entry; both open in the editor.
            var longerGap = (await app.Shown(calendar.Gaps).Until(gaps => gaps.Count == 1 && gaps[0].Height == 2.5 * hour - 2)).Single();
            // The new entry fills the gap: 150 minutes from 10:30.
            await app.OnMain(() => longerGap.CreateTimeEntryAndEdit.Execute());
            // From 14:00 to 15:30 is 90 minutes.
            app.OnMain(() => calendar.DragToCreateTimeEntry.DragCompleted.Accept(new DragActionPositioning(14 * hour, 15.5 * hour)));
            // Three entries from the start plus the two just made.
            var all = await app.InteractorFactory.TimeEntries.ObserveAllTimeEntriesVisibleToUser().Execute().Until(entries => entries.Count() == 5);
            Assert.Equal(new[] { ("Design", 9.0, 60.0), ("Review", 10.0, 30.0), ("", 10.5, 150.0), ("Lunch", 13.0, 45.0), ("", 14.0, 90.0) },
                all.OrderBy(entry => entry.Start).Select(entry => (entry.Description, (entry.Start.LocalDateTime - day).TotalHours, entry.Duration.Value / 60.0)));
            // Both new entries are empty and go to the editor once each.
            Assert.Equal(new[] { "", "" }, edited);

            await app.OnMain(() => calendar.ZoomInCommand.Execute());
            // One zoom step makes each hour four times as high.
            Assert.Equal(hour * 4, await calendar.HourHeight.Until(height => height != hour));
        }

        [Fact]
        public async Task ExternalCalendarEventsArePulledShownAndTurnedIntoEntries()
        {
            using var app = await TestContainer.SignedIn();
            var calendar = app.OnMain(() => app.RootViewModel.Load<CalendarViewModel>());
            using var activation = app.OnMain(() => calendar.Activator.Activate());
            var tomorrow = DateTime.Today.AddDays(1);
            app.OnMain(() => { calendar.ShowCalendarEvents = true; calendar.SelectedDate.Accept(tomorrow); });
            await app.InteractorFactory.Preferences.ObserveChanges().Execute().Until(preferences => preferences.ShowEventsInCalendar);
            // As the window does each time it comes to the front.
            app.OnMain(() => calendar.ExternalCalendarsPullTrigger.Accept());

            // The stand-in's calendar has a half-hour meeting every hour.
            var events = await app.Shown(calendar.ExternalCalendarEvents).Until(list => list.Count >= 20);
            Assert.All(events, block => Assert.True(block.StartTime.LocalDateTime < tomorrow.AddDays(1) && block.EndTime.LocalDateTime >= tomorrow));
            Assert.All(events, block => Assert.StartsWith("Meeting ", block.Event.Title));
            // Meetings wholly on that day (one reaching over midnight is copied as the part shown).
            var whole = events.Where(block => block.StartTime == block.Event.StartTime && block.EndTime == block.Event.EndTime).ToList();
            var (first, second, third) = (whole[0], whole[1], whole[2]);
            // One after another, as the user sees each entry appear before the next.
            var entries = Enumerable.Empty<TimeEntry>();
            foreach (var (command, block) in new[] { (calendar.CreateTimeEntryFromCalendarEventCommand, first), (calendar.DropCalendarEventCommand, second),
                (calendar.StartTimeEntryFromCalendarEventCommand, third) })
            {
                var count = entries.Count();
                app.OnMain(() => command.Execute(block));
                entries = await app.InteractorFactory.TimeEntries.ObserveAllTimeEntriesVisibleToUser().Execute().Until(all => all.Count() == count + 1);
            }
            // Two entries of 1800 seconds, a half hour each. The started one is still running and
            // has no duration, so it is left out here.
            Assert.Equal(new[] { (first.Event.Title, first.StartTime, (long?)1800), (second.Event.Title, second.StartTime, 1800) },
                entries.Where(entry => entry.Duration.HasValue).OrderBy(entry => entry.Start).Select(entry => (entry.Description, entry.Start, entry.Duration)));
            Assert.Equal(third.Event.Title, (await app.InteractorFactory.TimeEntries.ObserveRunningTimeEntry().Execute().Until(entry => entry != null)).Description);

            // Hidden again, the column empties and the choice is kept.
            app.OnMain(() => calendar.ShowCalendarEvents = false);
            await app.Shown(calendar.ExternalCalendarEvents).Until(list => list.Count == 0);
            await app.InteractorFactory.Preferences.ObserveChanges().Execute().Until(preferences => !preferences.ShowEventsInCalendar);
        }
    }

    /// <summary>
    /// Waits on observables with a fixed limit, so that a value that never comes fails the test
    /// instead of hanging it.
    /// </summary>
    internal static class ObservableWaitExtensions
    {
        /// <summary>
        /// Every wait through Until gives up after twenty seconds, and the Rx Timeout operator then
        /// fails the test with a TimeoutException rather than letting it hang.
        /// </summary>
        private static readonly TimeSpan patience = TimeSpan.FromSeconds(20);

        /// <summary>
        /// The first value that passes, awaited off the main loop (values the view model publishes
        /// there would otherwise continue the test on it).
        /// </summary>
        public static System.Threading.Tasks.Task<T> Until<T>(this IObservable<T> values, Func<T, bool> predicate)
            => values.FirstAsync(predicate).Timeout(patience).ObserveOn(System.Reactive.Concurrency.TaskPoolScheduler.Default).ToTask();
    }
}
