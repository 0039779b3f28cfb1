using System;
using System.IO;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Text.Json;
using ReactiveUI;
using Weldeza.Core.Desktop.UI.Services.AppUpdate;
using Weldeza.Core.Desktop.UI.ViewModels;
using Weldeza.Core.Desktop.UI.ViewModels.Controls;
using Weldeza.Core.Services.DataManagement;
using Weldeza.Core.Analytics;
using Weldeza.Core.Analytics.Events;
using Weldeza.Shared;
using Weldeza.Shared.Analytics.PostHog;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Analytics;
using Weldeza.Shared.Models.DTO;
using Weldeza.Shared.Models.Onboarding;
using Weldeza.Shared.Models.SetupAssistant;
using Weldeza.Shared.Models.Settings;
using Xunit;
using static Weldeza.Tests.DesktopUiTests;
using Task = System.Threading.Tasks.Task;

namespace Weldeza.Tests
{
    /// <summary>
    /// Jobs 42-54 of the job list, each through the view model the window binds as RootViewModel
    /// creates it, down to SQLite and the API stand-in, or to the interface of the platform service
    /// that ends the job on Windows.
    /// </summary>
    public sealed class JobTests42to54
    {
        private static readonly TimeSpan patience = TimeSpan.FromSeconds(20);

        [Fact]
        public async Task Job42ExportAndImport()
        {
            using var app = await TestContainer.SignedIn();
            var (window, dialogs) = await openExportImport(app);

            // Within the eight weeks the local database keeps after a sync.
            var day = DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd");
            var csv = write(app, "entries.csv", "Description,Project,Client,Start date,Start time,Duration,Billable,Tags",
                $"Imported,Website,Acme,{day},08:15:00,0:45:00,yes,\"design, review\"");
            var json = write(app, "entries.json", $"{{\"TimeEntries\":[{{\"Description\":\"From JSON\",\"StartDate\":\"{day}\",\"StartTime\":\"10:00:00\",\"Duration\":\"1:00:00\"}}]}}");
            foreach (var file in new[] { csv, json })
            {
                onMain(app, () => window.ImportFileName = file);
                await window.Import.Execute();
            }

            var exported = Path.Combine(Path.GetDirectoryName(csv), "exported");
            window.SaveExportDialog.RegisterHandler(context => context.SetOutput($"{exported}.{context.Input.FileName.Split('.').Last()}"));
            foreach (var format in new[] { ExportImportFormat.Csv, ExportImportFormat.Json })
            {
                onMain(app, () => (window.Format, window.FromDate, window.ToDate) = (format, DateTime.Today.AddDays(-2), DateTime.Today));
                await window.Export.Execute();
            }

            var email = (await app.DatabaseQueryFactory.User.Get().Execute()).Email.ToString();
            Assert.Equal(new[]
            {
                "Email,Client,Project,Task,Description,Billable,Start date,Start time,End date,End time,Duration,Tags",
                $"\"{email}\",\"Acme\",\"Website\",\"\",\"Imported\",\"Yes\",\"{day}\",\"08:15:00\",\"{day}\",\"09:00:00\",\"00:45:00\",\"design,review\"",
                $"\"{email}\",\"\",\"\",\"\",\"From JSON\",\"No\",\"{day}\",\"10:00:00\",\"{day}\",\"11:00:00\",\"01:00:00\",\"\"",
            }, File.ReadAllLines($"{exported}.csv"));
            var jsonEntries = JsonDocument.Parse(File.ReadAllText($"{exported}.json")).RootElement.GetProperty("TimeEntries");
            Assert.Equal(new[] { "Imported", "From JSON" }, jsonEntries.EnumerateArray().Select(entry => entry.GetProperty("Description").GetString()));
            Assert.Equal(new[] { Resources.ImportSuccessfulTitle, Resources.ImportSuccessfulTitle, Resources.ExportSuccessfulTitle, Resources.ExportSuccessfulTitle },
                dialogs.Select(dialog => dialog.title));

            await app.InteractorFactory.Sync.TriggerFullSync().Execute().LastOrDefaultAsync();
            await eventually(async () => (await app.DatabaseQueryFactory.TimeEntries.GetAllVisible().Execute()) is var entries
                && entries.Count == 2 && entries.All(entry => entry.ServerId != null) ? entries : null);
        }

        [Fact]
        public async Task ImportRefusesFilesItCannotTakeAndWritesNothing()
        {
            using var app = await TestContainer.SignedIn();
            var (window, dialogs) = await openExportImport(app);
            var cases = new[]
            {
                (write(app, "header.csv", "Description,Start date,Start time,Duration", ",,,"), Resources.ImportNoRecordsFoundMessage),
                (write(app, "date.csv", "Project,Start date,Start time,Duration", "Website,yesterday,08:00:00,1:00:00"), Resources.ImportFailedMessage),
                (write(app, "empty.json", "{}"), Resources.ImportFailedMessage),
                (write(app, "broken.json", "{\"TimeEntries\":"), Resources.ImportFailedMessage),
                (write(app, "entries.txt", "Description", "Notes"), Resources.ImportFailedMessage),
            };

            foreach (var (file, _) in cases)
            {
                onMain(app, () => window.ImportFileName = file);
                await window.Import.Execute();
            }

            Assert.Equal(cases.Select(c => (Resources.ImportFailedTitle, c.Item2)), dialogs);
            Assert.Empty(await app.DatabaseQueryFactory.TimeEntries.GetAllVisible().Execute());
            Assert.Empty(await app.InteractorFactory.Projects.GetAllInWorkspace(window.SelectedWorkspace.Id).Execute());
        }

        [Fact]
        public async Task Job43NewsFeed()
        {
            using var app = await TestContainer.SignedIn();
            var feed = onMain(app, () => app.RootViewModel.NewsFeedViewModel);

            // The stand-in serves news for other channels, versions and times too (see WeldezaApiStandIn).
            var news = await until(feed.News.Where(items => !items.IsEmpty));
            Assert.Equal(new[] { "Calendar", "Goals" }, news.Select(item => item.Title));
            Assert.True(await until(feed.HasUnreadNews));

            await feed.OpenNewsFeedWindow.Execute();
            var shown = new System.Collections.Generic.List<string>();
            using (feed.NewsItem.Subscribe(item => shown.Add(item.Title)))
            {
                await until(feed.CurrentNewsItemLabel.Where(label => label == string.Format(Resources.NewsPaging, 1, 2)));
                await feed.ShowNextItem.Execute();
                await until(feed.CurrentNewsItemLabel.Where(label => label == string.Format(Resources.NewsPaging, 2, 2)));
                await until(feed.HasUnreadNews.Where(unread => !unread));
            }

            Assert.Equal(new[] { "Calendar", "Goals" }, shown);
        }

        [Fact]
        public async Task Job44SendFeedback()
        {
            using var app = await TestContainer.SignedIn();
            var feedback = await onMain(app, () => app.RootViewModel.CogwheelMenuViewModel.OpenFeedback.Execute());
            var screenshot = write(app, "screenshot.png", "not really a picture");
            feedback.AttachFileDialog.RegisterHandler(context => context.SetOutput(screenshot));
            var sentDialogs = 0;
            feedback.SuccessfullySentMessageDialog.RegisterHandler(context =>
            {
                sentDialogs++;
                context.SetOutput(true);
            });
            var closed = false;
            using var closing = feedback.TriggerClose.Subscribe(_ => closed = true);

            await feedback.AttachFile.Execute();
            (feedback.Topic, feedback.FeedbackText) = (feedback.PossibleTopics[0], "The export button does nothing.");
            await feedback.Send.Execute();

            Assert.Equal(screenshot, feedback.AttachedFileName);
            Assert.False(feedback.IsSendingError);
            Assert.Equal(1, sentDialogs);
            Assert.True(closed);
        }

        [Fact]
        public async Task Job45WelcomeOnboarding()
        {
            using var app = await TestContainer.SignedIn();
            await app.OnboardingNavigation.NavigateToOnboardingOrProceed();
            var welcome = Assert.IsType<WelcomeWindowViewModel>(app.RootViewModel.Router.GetCurrentViewModel());
            using var activation = onMain(app, () => welcome.Activator.Activate());
            var finished = 0;
            using var finishing = welcome.FinishOnboarding.Subscribe(_ => finished++);

            await welcome.SelectIntentCommand.Execute(TimeTrackingIntent.Freelancing);
            Assert.Equal((WelcomeOnboardingStep.ThemeChoice, Resources.Finish), (welcome.CurrentStep, welcome.PrimaryButtonText));
            welcome.Theme = UiMode.Dark;
            await welcome.PrimaryButtonCommand.Execute();

            Assert.Equal(1, finished);
            Assert.Equal(TimeTrackingIntent.Freelancing, app.LocalSettings.TimeTrackingIntent.CurrentValue);
            Assert.Equal(UiMode.Dark, (await app.DatabaseQueryFactory.Preferences.Get().Execute()).Theme);
            await app.OnboardingNavigation.NavigateToOnboardingOrProceed();
            Assert.IsType<MainViewModel>(app.RootViewModel.Router.GetCurrentViewModel());
        }

        [Fact]
        public async Task Job46OnboardingHints()
        {
            using var app = await TestContainer.SignedIn();
            var timer = onMain(app, () => app.RootViewModel.Load<TimerViewModel, TimerViewModel.Input>(new TimerViewModel.Input(TimerViewModel.VisualMode.Normal)));
            using var activation = onMain(app, () => timer.Activator.Activate());
            var hints = timer.TimerOnboardingViewModel;

            await until(hints.ShowDescriptionHint.Where(shown => shown));
            onMain(app, () => ((NonRunningTimerViewModel)timer.EditableTimeEntry).DescriptionUserInput.Accept("Plan the week"));
            await until(hints.ShowStartButtonHint.Where(shown => shown));
            await hints.SkipStartHint.Execute();
            await until(hints.ShowProjectButtonHint.Where(shown => shown));
            await hints.DismissBasicOnboarding.Execute();

            await until(hints.ShowProjectButtonHint.Where(shown => !shown));
            var user = await app.DatabaseQueryFactory.User.Get().Execute();
            var stored = await app.DatabaseQueryFactory.UserOnboarding.GetUserOnboardingForFlow(user.ServerId.Value, OnboardingFlowType.Basic).Execute();
            Assert.Equal(OnboardingElement.ListViewEntry, stored.LastFinishedStep.Element);
        }

        [Fact]
        public async Task Job47SetupAssistant()
        {
            using var app = await TestContainer.SignedIn();
            // What the Windows setup assistant service stores for a personal user at the start.
            app.LocalSettings.TimeTrackingIntent.Save(TimeTrackingIntent.Personal);
            var state = SetupItemsStateSettings.Initial;
            state.SetState(SetupAssistantItemType.ManualMode, SetupAssistantItemState.Active);
            state.SetState(SetupAssistantItemType.Reports, SetupAssistantItemState.Pending);
            state.SetState(SetupAssistantItemType.Minitimer, SetupAssistantItemState.Active);
            state.SetState(SetupAssistantItemType.Tags, SetupAssistantItemState.Irrelevant);
            app.LocalSettings.SetupItemsState.Save(state);

            var assistant = onMain(app, () => app.RootViewModel.Load<SetupAssistantViewModel>());
            using var activation = onMain(app, () => assistant.Activator.Activate());
            await until(assistant.ActiveSetupItems.Where(items => items.SequenceEqual(new[]
                { SetupAssistantItem.ManualModeGeneric, SetupAssistantItem.ReportsGeneric, SetupAssistantItem.MinitimerGeneric })));

            var reportsLink = until(assistant.OpenUrl).ToTask();
            foreach (var (item, command) in new[]
                { (SetupAssistantItem.ManualModeGeneric, assistant.CardAction), (SetupAssistantItem.ReportsGeneric, assistant.CardAction), (SetupAssistantItem.MinitimerGeneric, assistant.CardSkip) })
            {
                await assistant.OpenSetupCard.Execute(item);
                await command.Execute();
            }

            Assert.StartsWith(WeldezaApiStandIn.Root.AbsoluteUri, await reportsLink);
            Assert.Equal(TimeEntryStartStopInputMode.Manual, (await app.DatabaseQueryFactory.Preferences.Get().Execute()).TimeEntryStartStopInputMode);
            await until(assistant.ActiveSetupItems.Where(items => !items.Any()));
            await until(assistant.PreviouslyViewedSetupItems.Where(items => items.SequenceEqual(new[] { SetupAssistantItem.MinitimerGeneric })));
        }

        [Fact]
        public async Task Job48TryWeldezaModal()
        {
            using var app = await TestContainer.SignedIn();
            var main = onMain(app, () => app.RootViewModel.Load<MainViewModel>());
            var modal = main.TryWeldezaModal.GetViewModel(System.Reactive.Unit.Default);
            var opened = new System.Collections.Generic.List<string>();
            using var opening = modal.OpenUrl.Subscribe(opened.Add);

            await modal.ExploreWeldeza20.Execute();
            Assert.Equal(TryWeldezaModalViewModel.DetailsSlide, modal.CurrentSlide);
            await modal.OpenMobileAppPage.Execute();
            await modal.OpenBrowserExtensionPage.Execute();
            await modal.Back.Execute();
            Assert.Equal(TryWeldezaModalViewModel.HookSlide, modal.CurrentSlide);
            await modal.GetDesktopApp.Execute();
            await modal.Dismiss.Execute();

            Assert.Equal(3, opened.Distinct().Count(url => Uri.IsWellFormedUriString(url, UriKind.Absolute)));
        }

        [Fact]
        public async Task Job49AppUpdate()
        {
            using var app = await TestContainer.SignedIn();
            var root = app.RootViewModel;
            Assert.True(app.Updates.PeriodicChecksStarted);

            var preferences = await onMain(app, () => root.CogwheelMenuViewModel.CheckForUpdates.Execute());
            Assert.Equal(1, app.Updates.Checks);
            using var activation = onMain(app, () => preferences.Activator.Activate());
            onMain(app, () => preferences.InstallUpdatesAutomatically = false);
            await onMain(app, preferences.Save);
            Assert.False(app.LocalSettings.InstallUpdatesAutomatically.CurrentValue);

            var main = onMain(app, () => root.Load<MainViewModel>());
            app.Updates.Status.OnNext(UpdateCheckStatus.UpdateAvailable("2.0.0"));
            Assert.True(await until(root.IsUpdateAvailable));
            Assert.Equal(Resources.Version + " 2.0.0", await until(preferences.LatestVersionText));
            await until(preferences.UpdateAndRestart.CanExecute.Where(can => can));
            await preferences.UpdateAndRestart.Execute();
            await until(main.UpdateAndRestart.CanExecute.Where(can => can));
            await main.UpdateAndRestart.Execute();
            Assert.Equal(2, app.Updates.Restarts);
        }

        [Fact]
        public async Task Job51StopTimerOnShutdown()
        {
            using var app = await TestContainer.SignedIn();
            var timer = onMain(app, () => app.RootViewModel.Load<TimerViewModel, TimerViewModel.Input>(new TimerViewModel.Input(TimerViewModel.VisualMode.Normal)));
            using var activation = onMain(app, () => timer.Activator.Activate());
            var workspaceId = (await app.InteractorFactory.Workspaces.GetDefault().Execute()).Id;
            await app.InteractorFactory.TimeEntries.Create(CreateTimeEntryDto.From(workspaceId, "Late work", DateTimeOffset.Now.AddMinutes(-30)), TimeEntryStartOrigin.TimerPlayButton).Execute();
            await until(timer.WhenAnyValue(vm => vm.EditableTimeEntry).Where(editor => editor is EditableTimeEntryViewModel));

            // The preference is off for a new account: the session ends with the entry running.
            app.Shutdown.Events.OnNext(System.Reactive.Unit.Default);
            Assert.Equal(0, app.Shutdown.Waits);

            var preferences = onMain(app, () => app.RootViewModel.Load<PreferencesWindowViewModel, PreferencesWindowViewModel.Input>(new PreferencesWindowViewModel.Input(true)));
            using var preferencesActivation = onMain(app, () => preferences.Activator.Activate());
            await until(preferences.WhenAnyValue(vm => vm.ReminderFrom).Where(from => !string.IsNullOrEmpty(from)));
            onMain(app, () => preferences.StopEntryOnShutdownEnabled = true);
            await onMain(app, preferences.Save);
            await until(app.InteractorFactory.Preferences.ObserveChanges().Execute().Where(p => p.StopEntryOnShutdown));

            app.Shutdown.Events.OnNext(System.Reactive.Unit.Default);
            Assert.Equal(1, app.Shutdown.Waits);
            await until(app.InteractorFactory.TimeEntries.ObserveRunningTimeEntry().Execute().Where(entry => entry == null));
        }

        [Fact]
        public async Task Job52Quit()
        {
            using var app = await TestContainer.SignedIn();

            app.RootViewModel.OnQuit(originatesFromKeyboardShortcut: false);
            app.RootViewModel.OnQuit(originatesFromKeyboardShortcut: true);

            Assert.Single(app.Analytics.Events.OfType<KeyboardShortcutEvent>(), e => e.Shortcut == KeyboardShortcut.Quit);
        }

        /// <summary>
        /// The change log itself is read and shown by the Windows project only (ChangeLogManager,
        /// WebView2); the about section's version comes from the view model.
        /// </summary>
        [Fact]
        public async Task Job53AboutShowsTheVersion()
        {
            using var app = await TestContainer.SignedIn();

            var preferences = await onMain(app, () => app.RootViewModel.CogwheelMenuViewModel.OpenPreferences.Execute(false));

            Assert.Equal($"1.0.0 {(Environment.Is64BitProcess ? "64" : "32")}", preferences.VersionText);
        }

        [Fact]
        public async Task Job54Analytics()
        {
            using var app = await TestContainer.SignedIn();
            var analytics = app.InteractorFactory.Analytics;
            PostHogEvent named(string name) => new PostHogEvent(null, name, DateTimeOffset.UtcNow, new System.Collections.Generic.Dictionary<string, string> { ["os"] = "windows" });

            // Taken by the stand-in, or refused by it for good: neither is kept.
            await analytics.SendPostHogMessage(named("app_started")).Execute();
            await analytics.SendPostHogMessage(named("")).Execute();
            Assert.Empty(await app.DatabaseQueryFactory.Analytics.GetUnsentPostHogMessages().Execute());

            // What a send without a network leaves behind goes out with the next flush.
            foreach (var name in new[] { "timer_started", "timer_stopped" })
                await app.DatabaseQueryFactory.Analytics.StoreUnsentPostHogMessage(named(name)).Execute();
            using (analytics.StartPeriodicPostHogAnalyticsFlush().Execute())
                await eventually(async () => (await app.DatabaseQueryFactory.Analytics.GetUnsentPostHogMessages().Execute()).IsEmpty ? app : null);
        }

        private static async System.Threading.Tasks.Task<(ExportImportWindowViewModel, System.Collections.Generic.List<(string title, string message)>)> openExportImport(TestContainer app)
        {
            var window = await onMain(app, () => app.RootViewModel.CogwheelMenuViewModel.OpenExportImport.Execute());
            onMain(app, () => window.Activator.Activate());
            await until(window.WhenAnyValue(vm => vm.SelectedWorkspace).WhereNotNull());
            var dialogs = new System.Collections.Generic.List<(string title, string message)>();
            window.ExportImportResultDialog.RegisterHandler(context =>
            {
                dialogs.Add(context.Input);
                context.SetOutput(true);
            });
            return (window, dialogs);
        }

        private static string write(TestContainer app, string name, params string[] lines)
        {
            var path = Path.Combine(Path.GetDirectoryName(app.PlatformInfo.DatabasePath), name);
            File.WriteAllLines(path, lines);
            return path;
        }

        /// <summary>
        /// Runs on the main event loop, where the views drive their view models.
        /// </summary>
        private static T onMain<T>(TestContainer app, Func<T> action) => Observable.Start(action, app.SchedulerProvider.MainScheduler).Wait();

        private static void onMain(TestContainer app, Action action) => Observable.Start(action, app.SchedulerProvider.MainScheduler).Wait();

        /// <summary>
        /// The first value, awaited off the main event loop where view models often emit it.
        /// </summary>
        private static IObservable<T> until<T>(IObservable<T> values) => values.FirstAsync().Timeout(patience).ObserveOn(TaskPoolScheduler.Default);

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
