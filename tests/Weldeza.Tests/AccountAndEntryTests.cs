using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using ReactiveUI;
using Weldeza.Core.Analytics;
using Weldeza.Core.Desktop.UI.DropDowns;
using Weldeza.Core.Desktop.UI.DropDowns.Clients;
using Weldeza.Core.Desktop.UI.DropDowns.Project;
using Weldeza.Core.Desktop.UI.DropDowns.Tags;
using Weldeza.Core.Desktop.UI.Navigation.DialogInteraction;
using Weldeza.Core.Desktop.UI.TimeEntryGrouping;
using Weldeza.Core.Desktop.UI.ViewModels;
using Weldeza.Core.Interactors.UserAccess;
using Weldeza.Networking.Exceptions;
using Weldeza.Shared;
using Weldeza.Shared.Extensions.Reactive;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Analytics;
using Weldeza.Shared.Models.DTO;
using Weldeza.Shared.Models.Settings;
using Xunit;
using TestContainer = Weldeza.Tests.DesktopUiTests.TestContainer;

namespace Weldeza.Tests
{
    /// <summary>
    /// The account, timer and entry jobs, each driven from the view model its window binds, as
    /// RootViewModel creates it, down to the SQLite file and the API stand-in.
    /// </summary>
    public sealed class AccountAndEntryTests
    {
        private static readonly TimeSpan patience = TimeSpan.FromSeconds(20);

        private static string newEmail() => $"jobs-{Guid.NewGuid():N}@example.com";

        private static async System.Threading.Tasks.Task<string> emailOf(TestContainer app)
            => (await app.DatabaseQueryFactory.User.Get().Execute()).Email.ToString();

        private static TimerViewModel timer(TestContainer app)
            => app.OnMain(() => app.RootViewModel.Load<TimerViewModel, TimerViewModel.Input>(new TimerViewModel.Input(TimerViewModel.VisualMode.Normal)));

        /// <summary>
        /// The main screen with its timer shown, and the cogwheel menu the timer view hands itself to.
        /// </summary>
        private static (CogwheelMenuViewModel, TimerViewModel) mainScreen(TestContainer app)
        {
            var main = app.OnMain(() => app.RootViewModel.Load<MainViewModel>());
            app.OnMain(() => main.TimerViewModel.Activator.Activate());
            var menu = app.OnMain(() => app.RootViewModel.CogwheelMenuViewModel);
            app.OnMain(() => menu.SetTimerViewModel(main.TimerViewModel));
            return (menu, main.TimerViewModel);
        }

        private static async System.Threading.Tasks.Task<TimeEntry> create(TestContainer app, string description, DateTimeOffset start, TimeSpan? duration = null, long? projectId = null)
        {
            var workspaceId = (await app.InteractorFactory.Workspaces.GetDefault().Execute()).Id;
            return await app.InteractorFactory.TimeEntries.Create(CreateTimeEntryDto.From(workspaceId, description, start, projectId: projectId, duration: duration),
                TimeEntryStartOrigin.TimerPlayButton).Execute();
        }

        /// <summary>The entry rows the list shows, once there are as many as expected.</summary>
        private static async System.Threading.Tasks.Task<IList<TimeEntryByPropertiesGroupViewModel>> rows(TestContainer app, ListViewModel list, int count)
            => (await app.Seen(list.TimeEntries.Select(items => items.OfType<TimeEntryByPropertiesGroupViewModel>().ToList()),
                items => items.Count == count)).ToList();

        /// <summary>The view models a dialog interaction opens, as the view that handles it shows them.</summary>
        private static IObservable<TViewModel> opens<TViewModel, TInput, TOutput>(ViewModelInteraction<TViewModel, TInput, TOutput> interaction)
        {
            var opened = new ReplaySubject<TViewModel>();
            interaction.RegisterHandler(context =>
            {
                opened.OnNext(interaction.GetViewModel(context.Input));
                context.SetOutput(default);
            });
            return opened;
        }

        /// <summary>The timer's draft, shown on the main screen.</summary>
        private static async System.Threading.Tasks.Task<NonRunningTimerViewModel> draftOf(TestContainer app)
        {
            var shown = timer(app);
            app.OnMain(() => shown.Activator.Activate());
            return (NonRunningTimerViewModel)await app.Seen(shown.WhenAnyValue(vm => vm.EditableTimeEntry), vm => vm is NonRunningTimerViewModel);
        }

        /// <summary>
        /// The project dialogs a drop-down opens; as the dialog window does, each closes when its view
        /// model says so and hands back what it saved.
        /// </summary>
        private static IObservable<CreateProjectViewModel> projectDialogs(ProjectDropDownViewModel projects)
        {
            var opened = new ReplaySubject<CreateProjectViewModel>();
            projects.CreateProjectDialog.RegisterHandler(context =>
            {
                var dialog = projects.CreateProjectDialog.GetViewModel(context.Input);
                opened.OnNext(dialog);
                return dialog.CloseDialog.Take(1).Do(_ => context.SetOutput(dialog.Output));
            });
            return opened;
        }

        private static System.Threading.Tasks.Task<TimeEntry> stored(TestContainer app, long id)
            => app.DatabaseQueryFactory.Entities.GetById<TimeEntry>(id).Execute();

        private static System.Threading.Tasks.Task<TimeEntry> running(TestContainer app, Func<TimeEntry, bool> predicate)
            => app.Seen(app.InteractorFactory.TimeEntries.ObserveRunningTimeEntry().Execute(), predicate);

        [Fact]
        public async Task LogIn()
        {
            using var app = TestContainer.SignedOut();
            var login = app.OnMain(() => app.RootViewModel.Load<LoginViewModel>());
            var email = newEmail();

            await app.Execute(() => login.Login.Execute());
            await app.OnMain(() => login.HandleAuthenticationResponse("a-code", "the-state-of-another-attempt"));
            Assert.Equal(Resources.GenericLoginError, login.ErrorMessage);
            Assert.False(app.UserAccessManager.CheckIfLoggedIn());

            await app.SignInThrough(login, login.Login, email);
            // The user is stored by the sync that follows the sign-in.
            await app.Synced();

            Assert.Equal("", login.ErrorMessage);
            Assert.True(app.UserAccessManager.CheckIfLoggedIn());
            Assert.Equal(email, await emailOf(app));
            Assert.IsType<WelcomeWindowViewModel>(app.RootViewModel.Router.GetCurrentViewModel());
        }

        [Fact]
        public async Task AutomaticLogin()
        {
            using var fresh = TestContainer.SignedOut();
            Assert.Equal(AccessLevel.NotLoggedIn, fresh.InteractorFactory.User.GetAccessLevel().Execute());

            var first = await TestContainer.SignedIn();
            var workspaceId = (await first.InteractorFactory.Workspaces.GetDefault().Execute()).Id;
            await first.InteractorFactory.TimeEntries.Create(CreateTimeEntryDto.From(workspaceId, "Left running", DateTimeOffset.Now.AddMinutes(-5)), TimeEntryStartOrigin.TimerPlayButton).Execute();
            await first.Synced();
            first.Dispose();

            // As the app's start does: the saved token decides between the main and the login screen.
            using var app = TestContainer.Restarted(first);
            Assert.Equal(AccessLevel.LoggedIn, app.InteractorFactory.User.GetAccessLevel().Execute());
            await app.UserAccessManager.LoginWithSavedCredentials();
            await app.Execute(() => app.RootViewModel.Router.NavigateAndReset.Execute(app.RootViewModel.Load<MainViewModel>()));

            Assert.IsType<MainViewModel>(app.RootViewModel.Router.GetCurrentViewModel());
            var shown = timer(app);
            using (app.OnMain(() => shown.Activator.Activate()))
            {
                var editor = await app.Seen(shown.WhenAnyValue(vm => vm.EditableTimeEntry), vm => vm is EditableTimeEntryViewModel);
                Assert.Equal("Left running", await app.Seen(editor.Description, description => description != ""));
            }

            await app.Synced();
            Assert.Contains((await app.OnServer()).TimeEntries, entry => entry.Description == "Left running");
        }

        [Fact]
        public async Task ReLoginAfterTokenExpiry()
        {
            using var app = await TestContainer.SignedIn();
            var email = await emailOf(app);
            var errors = app.SyncManager.Errors.Replay();
            using var _ = errors.Connect();

            await app.ExpireSession();
            await app.Synced();
            Assert.IsType<UnauthorizedException>(await errors.FirstAsync().Timeout(patience));

            var reset = app.OnMain(() => app.RootViewModel.Load<TokenResetViewModel>());
            using var activation = app.OnMain(() => reset.Activator.Activate());
            Assert.Contains(email, await app.Seen(reset.WhenAnyValue(vm => vm.InstructionText), text => text != null));
            await app.SignInThrough(reset, reset.LogIn, email);

            Assert.Equal(AccessLevel.LoggedIn, app.InteractorFactory.User.GetAccessLevel().Execute());
            var workspaceId = (await app.InteractorFactory.Workspaces.GetDefault().Execute()).Id;
            await app.InteractorFactory.TimeEntries.Create(CreateTimeEntryDto.From(workspaceId, "After signing in again", DateTimeOffset.Now), TimeEntryStartOrigin.TimerPlayButton).Execute();
            await app.Synced();
            Assert.Contains((await app.OnServer()).TimeEntries, entry => entry.Description == "After signing in again");
        }

        [Fact]
        public async Task NoWorkspaceScreen()
        {
            using var app = TestContainer.SignedOut();
            var login = app.OnMain(() => app.RootViewModel.Load<LoginViewModel>());
            await app.SignInThrough(login, login.Login, newEmail());
            Assert.Empty(await app.InteractorFactory.Workspaces.Get().Execute());

            var screen = app.OnMain(() => app.RootViewModel.Load<NoWorkspaceViewModel>());
            await app.Seen(screen.ShowRefreshBranch, shown => shown);
            await app.Execute(() => screen.Refresh.Execute());

            Assert.False(await screen.RefreshFoundNothing.FirstAsync());
            Assert.NotEmpty(await app.InteractorFactory.Workspaces.Get().Execute());
            Assert.IsType<MainViewModel>(app.RootViewModel.Router.GetCurrentViewModel());
        }

        [Fact]
        public async Task LogOut()
        {
            using var app = await TestContainer.SignedIn();
            var workspaceId = (await app.InteractorFactory.Workspaces.GetDefault().Execute()).Id;
            await app.ExpireSession();
            await app.InteractorFactory.TimeEntries.Create(CreateTimeEntryDto.From(workspaceId, "Not on the server yet", DateTimeOffset.Now), TimeEntryStartOrigin.TimerPlayButton).Execute();
            await app.Synced();

            // "No, try syncing" in Preferences ends though the sync, frozen by the 401, drops the job.
            var preferences = app.OnMain(() => app.RootViewModel.PreferencesWindowViewModel);
            using (app.OnMain(() => preferences.Activator.Activate()))
            using (app.Confirm(preferences.LogoutConfirmationDialog))
                await app.Execute(() => preferences.SignOut.Execute());
            Assert.True(app.UserAccessManager.CheckIfLoggedIn());

            var menu = app.OnMain(() => app.RootViewModel.CogwheelMenuViewModel);
            SimpleDialogViewModel asked = null;
            var answers = new Queue<bool>(new[] { true, false });
            menu.LogoutConfirmationDialog.RegisterHandler(dialog =>
            {
                asked = menu.LogoutConfirmationDialog.GetViewModel(dialog.Input);
                dialog.SetOutput(answers.Dequeue());
            });
            // "Sync first" in the menu ends signed in, though the sync brought nothing before it settled.
            await app.Execute(() => menu.LogOut.Execute());
            Assert.True(app.UserAccessManager.CheckIfLoggedIn());
            await app.Execute(() => menu.LogOut.Execute());

            Assert.Contains("1 time entry", asked.ContentText);
            Assert.IsType<LoginViewModel>(app.RootViewModel.Router.GetCurrentViewModel());
            Assert.Null(await app.DatabaseQueryFactory.User.Get().Execute());
            Assert.Equal(AccessLevel.NotLoggedIn, app.InteractorFactory.User.GetAccessLevel().Execute());
        }

        [Fact]
        public async Task CloseAccount()
        {
            using var app = await TestContainer.SignedIn();
            var preferences = app.OnMain(() => app.RootViewModel.PreferencesWindowViewModel);
            using var activation = app.OnMain(() => preferences.Activator.Activate());
            var answers = new Queue<bool?>(new bool?[] { null, true });
            preferences.CloseAccountDialog.RegisterHandler(dialog => dialog.SetOutput(answers.Dequeue()));

            Assert.False(await app.Execute(() => preferences.CloseAccount.Execute()));
            Assert.True(app.UserAccessManager.CheckIfLoggedIn());

            var token = app.UserAccessManager.GetSavedAccessToken();
            Assert.True(await app.Execute(() => preferences.CloseAccount.Execute()));

            Assert.IsType<LoginViewModel>(app.RootViewModel.Router.GetCurrentViewModel());
            Assert.Null(await app.DatabaseQueryFactory.User.Get().Execute());
            await Assert.ThrowsAsync<UnauthorizedException>(() => app.ApiFactory.CreateApiWith(
                Weldeza.Networking.Network.Credentials.WithAccessToken(() => token), app.Log, app.TimeService).User.Get());
        }

        [Fact]
        public async Task StartATimer()
        {
            using var app = await TestContainer.SignedIn();
            var shown = timer(app);
            using var activation = app.OnMain(() => shown.Activator.Activate());
            var draft = (NonRunningTimerViewModel)await app.Seen(shown.WhenAnyValue(vm => vm.EditableTimeEntry), vm => vm is NonRunningTimerViewModel);

            // A duration that is no duration leaves the start at now.
            app.OnMain(() =>
            {
                draft.DescriptionUserInput.Accept("Write the report");
                draft.Duration = "25:61";
            });
            await app.Execute(() => shown.StartStop.Execute());

            var entry = await running(app, e => e != null);
            Assert.Equal("Write the report", entry.Description);
            Assert.InRange(DateTimeOffset.Now - entry.Start, TimeSpan.Zero, TimeSpan.FromMinutes(1));
            var editor = await app.Seen(shown.WhenAnyValue(vm => vm.EditableTimeEntry), vm => vm is EditableTimeEntryViewModel);
            Assert.Equal("Write the report", await app.Seen(((EditableTimeEntryViewModel)editor).Description, d => d != ""));
            Assert.True(await shown.IsRunning.FirstAsync());

            await app.Synced();
            var onServer = Assert.Single((await app.OnServer()).TimeEntries, e => e.Description == "Write the report");
            Assert.Null(onServer.Duration);
        }

        [Fact]
        public async Task StopTheRunningTimer()
        {
            using var app = await TestContainer.SignedIn();
            var workspaceId = (await app.InteractorFactory.Workspaces.GetDefault().Execute()).Id;
            var started = await app.InteractorFactory.TimeEntries.Create(CreateTimeEntryDto.From(workspaceId, "Call with the team", DateTimeOffset.Now.AddMinutes(-30)), TimeEntryStartOrigin.TimerPlayButton).Execute();
            var (menu, shown) = mainScreen(app);
            await app.Seen(shown.IsRunning, isRunning => isRunning);

            await app.Execute(() => menu.Stop.Execute(TimeEntryStopOrigin.Keyboard));

            await running(app, entry => entry == null);
            await app.Seen(shown.WhenAnyValue(vm => vm.EditableTimeEntry), vm => vm is NonRunningTimerViewModel);
            var stopped = await stored(app, started.Id);
            Assert.InRange(stopped.Duration.Value, 29 * 60, 31 * 60);

            // Stopping again with nothing running changes nothing.
            await app.Execute(() => menu.Stop.Execute(TimeEntryStopOrigin.Keyboard));
            Assert.Equal(stopped.Duration, (await stored(app, started.Id)).Duration);

            await app.Synced();
            var onServer = Assert.Single((await app.OnServer()).TimeEntries);
            Assert.Equal(stopped.Duration, onServer.Duration);
        }

        [Fact]
        public async Task ContinueAnEntry()
        {
            using var app = await TestContainer.SignedIn();
            var workspaceId = (await app.InteractorFactory.Workspaces.GetDefault().Execute()).Id;
            var projectId = (await app.InteractorFactory.Projects.Create(new CreateProjectDto { Name = "Design", Color = "#0B83D9", WorkspaceId = workspaceId })
                .Execute()).Select(project => project.Id, _ => 0L);
            var review = await create(app, "Design review", DateTimeOffset.Now.AddHours(-3), TimeSpan.FromMinutes(20), projectId);
            await app.InteractorFactory.Projects.Archive(projectId).Execute();
            await create(app, "Emails", DateTimeOffset.Now.AddHours(-2), TimeSpan.FromMinutes(10));
            // The main screen asks whether to continue without the archived project; the user agrees.
            var main = app.OnMain(() => app.RootViewModel.Load<MainViewModel>());
            var asked = 0;
            main.ShouldContinueWithoutArchivedProjectDialog.RegisterHandler(dialog => { asked++; dialog.SetOutput(true); });
            var list = app.OnMain(() => app.RootViewModel.Load<ListViewModel>());
            using var activation = app.OnMain(() => list.Activator.Activate());

            var row = (await rows(app, list, count: 2)).Single(r => r.Description == "Design review");
            app.OnMain(() => row.Continue.Execute(row));

            var continued = await running(app, entry => entry != null);
            Assert.Equal(("Design review", null, 1), (continued.Description, continued.ProjectId, asked));
            Assert.NotEqual(review.Id, continued.Id);
            Assert.InRange(DateTimeOffset.Now - continued.Start, TimeSpan.Zero, TimeSpan.FromMinutes(1));
            Assert.Equal(20 * 60, (await stored(app, review.Id)).Duration);

            await app.Synced();
            var onServer = (await app.OnServer()).TimeEntries.Where(entry => entry.Description == "Design review").ToList();
            Assert.Equal(2, onServer.Count);
            Assert.Single(onServer, entry => entry.Duration == null);
        }

        [Fact]
        public async Task EditAnEntry()
        {
            using var app = await TestContainer.SignedIn();
            var entry = await create(app, "Draft the plan", DateTimeOffset.Now.AddHours(-3), TimeSpan.FromMinutes(30));
            var list = app.OnMain(() => app.RootViewModel.Load<ListViewModel>());
            using var activation = app.OnMain(() => list.Activator.Activate());
            var dialogs = opens(list.OpenEditTimeEntryDialog);

            // As a click on the row's description does.
            var row = Assert.Single(await rows(app, list, count: 1));
            app.OnMain(() => row.OpenEditDialog.Execute(new EditTimeEntryDialogViewModelInput(row.TimeEntry, row.TimeEntryIds, false,
                EditTimeEntryUiElement.Description, EditTimeEntryDialogMode.EditExistingTimeEntry, true, row.SyncStatus)));
            var dialog = await app.Seen(dialogs, _ => true);
            using var dialogActivation = app.OnMain(() => dialog.Activator.Activate());
            var editor = dialog.EditableTimeEntry;

            void type(BehaviorRelay<bool> focus, Action typing)
                => app.OnMain(() => { focus.Accept(true); typing(); focus.Accept(false); });
            type(editor.IsDescriptionFocused, () => editor.DescriptionUserInput.Accept("Draft the quarterly plan"));
            await app.Seen(app.InteractorFactory.TimeEntries.ObserveAllTimeEntriesVisibleToUser().Execute(),
                entries => entries.Any(e => e.Description == "Draft the quarterly plan"));
            // Seventy-five minutes is no clock time; the duration stays.
            type(editor.IsDurationFocused, () => editor.Duration = "1:75");
            type(editor.IsDurationFocused, () => editor.Duration = "1:15");
            await app.Execute(() => dialog.Save.Execute());

            var edited = await app.Seen(app.InteractorFactory.TimeEntries.ObserveAllTimeEntriesVisibleToUser().Execute()
                .Select(entries => entries.Single(e => e.Id == entry.Id)), e => e.Duration != 30 * 60);
            Assert.Equal(75 * 60, edited.Duration);
            Assert.Equal("Draft the quarterly plan", edited.Description);
            Assert.Equal(entry.Start.ToUnixTimeSeconds(), edited.Start.ToUnixTimeSeconds());

            await app.Synced();
            var onServer = Assert.Single((await app.OnServer()).TimeEntries);
            Assert.Equal(("Draft the quarterly plan", 75L * 60), (onServer.Description, onServer.Duration));
        }

        [Fact]
        public async Task ManualMode()
        {
            using var app = await TestContainer.SignedIn();
            var (menu, shown) = mainScreen(app);
            await app.Seen(app.InteractorFactory.Preferences.ObserveChanges().Execute(), p => p != null);
            // As the timer view binds it from the start: the add button replaces the start button.
            var shownMode = shown.IsManualInputMode.Replay(1);
            using var bound = shownMode.Connect();

            await app.Execute(() => menu.SwitchMode.Execute(true));
            await app.Seen(shownMode, manual => manual);
            Assert.True(app.OnMain(() => menu.IsManualMode));

            // In manual mode "New" opens the add dialog on a stopped draft of the last half hour.
            var dialogs = opens(shown.OpenEditTimeEntryDialog);
            await app.Execute(() => shown.ManualAddEntryCommand.Execute());
            var dialog = await app.Seen(dialogs, _ => true);
            Assert.True(dialog.IsAddNewTimeEntryMode);
            using var activation = app.OnMain(() => dialog.Activator.Activate());
            var editor = dialog.EditableTimeEntry;
            app.OnMain(() =>
            {
                editor.IsDescriptionFocused.Accept(true);
                editor.DescriptionUserInput.Accept("Workshop notes");
                editor.IsDescriptionFocused.Accept(false);
                // Not a duration; the draft keeps its half hour until a real one is typed.
                editor.IsDurationFocused.Accept(true);
                editor.Duration = "half an hour";
                editor.IsDurationFocused.Accept(false);
                editor.IsDurationFocused.Accept(true);
                editor.Duration = "45";
                editor.IsDurationFocused.Accept(false);
            });
            await app.Seen(editor.WhenAnyValue(vm => vm.StopTime), stop => stop - editor.StartTime == TimeSpan.FromMinutes(45));
            await app.Execute(() => dialog.Save.Execute());

            var added = Assert.Single(await app.Seen(app.InteractorFactory.TimeEntries.ObserveAllTimeEntriesVisibleToUser().Execute(), entries => entries.Any()));
            Assert.Equal(("Workshop notes", 45L * 60), (added.Description, added.Duration));
            Assert.Null(await app.InteractorFactory.TimeEntries.ObserveRunningTimeEntry().Execute().FirstAsync());
            await app.Synced();
            Assert.Equal(TimeEntryStartStopInputMode.Manual, (await app.OnServer()).Preferences.TimeEntryStartStopInputMode);
        }

        [Fact]
        public async Task DeleteAnEntry()
        {
            using var app = await TestContainer.SignedIn();
            await create(app, "Lunch", DateTimeOffset.Now.AddHours(-3), TimeSpan.FromMinutes(40));
            await create(app, "Coffee", DateTimeOffset.Now.AddHours(-2), TimeSpan.FromMinutes(10));
            await create(app, "Started by mistake", DateTimeOffset.Now.AddMinutes(-1));
            await app.Synced();
            var (_, shown) = mainScreen(app);
            await app.Seen(shown.IsRunning, isRunning => isRunning);

            await app.Execute(() => shown.Delete.Execute());
            await running(app, entry => entry == null);

            var list = app.OnMain(() => app.RootViewModel.Load<ListViewModel>());
            using var activation = app.OnMain(() => list.Activator.Activate());
            var answers = new Queue<bool?>(new bool?[] { false, true });
            list.DeleteTimeEntryDialog.RegisterHandler(dialog => dialog.SetOutput(answers.Dequeue()));
            var lunch = (await rows(app, list, count: 2)).Single(row => row.Description == "Lunch");
            app.OnMain(() => lunch.RemoveTimeEntry.Execute(lunch));
            app.OnMain(() => lunch.RemoveTimeEntry.Execute(lunch));

            Assert.Equal("Coffee", Assert.Single(await rows(app, list, count: 1)).Description);
            Assert.Empty(answers);
            await app.Synced();
            Assert.Equal("Coffee", Assert.Single((await app.OnServer()).TimeEntries).Description);
        }

        [Fact]
        public async Task SplitAnEntry()
        {
            using var app = await TestContainer.SignedIn();
            var planning = await create(app, "Sprint planning", DateTimeOffset.Now.AddHours(-4), TimeSpan.FromMinutes(90));
            await create(app, "Stand-up", DateTimeOffset.Now.AddHours(-2), TimeSpan.FromSeconds(20));
            var list = app.OnMain(() => app.RootViewModel.Load<ListViewModel>());
            using var activation = app.OnMain(() => list.Activator.Activate());
            var dialogs = opens(list.OpenSplitDialog);
            var refused = 0;
            list.SplitTimeEntryRestrictionDialog.RegisterHandler(dialog => { refused++; dialog.SetOutput(true); });

            // Twenty seconds are too short to split.
            var rowsBefore = await rows(app, list, count: 2);
            var standUp = rowsBefore.Single(row => row.Description == "Stand-up");
            await app.Execute(() => standUp.SplitTimeEntry.Execute(standUp));
            Assert.Equal(1, refused);

            var row = rowsBefore.Single(r => r.Description == "Sprint planning");
            await app.Execute(() => row.SplitTimeEntry.Execute(row));
            var dialog = await app.Seen(dialogs, _ => true);
            using var dialogActivation = app.OnMain(() => dialog.Activator.Activate());
            app.OnMain(() => { dialog.FirstPartHeight = 100; dialog.SecondPartHeight = 200; });
            Assert.Equal("0:30:00", await app.Seen(dialog.WhenAnyValue(vm => vm.FirstPartDurationString), text => text != null));
            Assert.Equal("1:00:00", dialog.SecondPartDurationString);
            await app.Execute(() => dialog.Split.Execute());

            // The two parts show as one group of the day.
            Assert.Equal(2, (await app.Seen(list.TimeEntries.Select(items => items.OfType<TimeEntryByPropertiesGroupViewModel>()
                .SingleOrDefault(r => r.Description == "Sprint planning")), group => group?.TimeEntriesCount == 2)).TimeEntriesCount);
            var parts = (await app.InteractorFactory.TimeEntries.ObserveAllTimeEntriesVisibleToUser().Execute().FirstAsync())
                .Where(r => r.Description == "Sprint planning").OrderBy(r => r.Start).ToList();
            Assert.Equal(new long?[] { 30 * 60, 60 * 60 }, parts.Select(part => part.Duration));
            Assert.Equal(planning.Start.AddMinutes(30).ToUnixTimeSeconds(), parts[1].Start.ToUnixTimeSeconds());
            await app.Synced();
            Assert.Equal(new long?[] { 30 * 60, 60 * 60 }, (await app.OnServer()).TimeEntries
                .Where(e => e.Description == "Sprint planning").OrderBy(e => e.Start).Select(e => e.Duration));
        }

        [Fact]
        public async Task CreateAProject()
        {
            using var app = await TestContainer.SignedIn();
            var draft = await draftOf(app);
            var projects = draft.ProjectDropDown;
            using var dropDownShown = app.OnMain(() => projects.Activator.Activate());
            var dialogs = projectDialogs(projects);

            var opened = 0;
            async System.Threading.Tasks.Task<CreateProjectViewModel> openFor(string searched)
            {
                app.OnMain(() => projects.IsDropDownOpen.Accept(true));
                await app.Seen(projects.WhenAnyValue(vm => vm.SelectedWorkspace), workspace => workspace != null);
                app.OnMain(() => projects.SearchedName = searched);
                app.OnMain(() => projects.CreateProjectClick.Execute(EntityCreationAction.ButtonClick).Subscribe());
                return await app.Seen(dialogs.Skip(opened++), dialog => dialog.Name == searched);
            }

            var first = await openFor("Website");
            using (app.OnMain(() => first.Activator.Activate()))
                await app.Execute(() => first.Save.Execute());
            Assert.Equal("Website", await app.Seen(draft.WhenAnyValue(vm => vm.ProjectName), name => name != null));

            // The same name again is refused and the dialog stays until the name is changed.
            var second = await openFor("Website");
            using (app.OnMain(() => second.Activator.Activate()))
            {
                await app.Execute(() => second.Save.Execute());
                var refusal = await app.Seen(second.ProjectNameValidation.ValidationChanged, state => !state.IsValid);
                Assert.Equal(Resources.ProjectAlreadyExists, refusal.Text.FirstOrDefault());
                Assert.Null(second.Output);
                app.OnMain(() => second.Name = "Website redesign");
                await app.Execute(() => second.Save.Execute());
            }

            Assert.Equal("Website redesign", await app.Seen(draft.WhenAnyValue(vm => vm.ProjectName), name => name != "Website"));
            await app.Synced();
            Assert.Equal(new[] { "Website", "Website redesign" }, (await app.OnServer()).Projects.Select(p => p.Name).OrderBy(n => n));
        }

        [Fact]
        public async Task ArchiveAndPinAProject()
        {
            using var app = await TestContainer.SignedIn();
            var workspaceId = (await app.InteractorFactory.Workspaces.GetDefault().Execute()).Id;
            foreach (var name in new[] { "Alpha", "Beta", "Gamma" })
                await app.InteractorFactory.Projects.Create(new CreateProjectDto { Name = name, Color = "#0B83D9", WorkspaceId = workspaceId }).Execute();
            var projects = (await draftOf(app)).ProjectDropDown;
            using var dropDownShown = app.OnMain(() => projects.Activator.Activate());
            app.OnMain(() => projects.IsDropDownOpen.Accept(true));
            IObservable<List<string>> shownProjects = projects.Results.Select(items => items.OfType<ProjectItemViewModel>().Select(p => p.Name).ToList());
            ProjectItemViewModel row(string name) => app.OnMain(() => projects.Results.FirstAsync().Wait().OfType<ProjectItemViewModel>().First(p => p.Name == name));
            await app.Seen(shownProjects, names => names.Count == 3);

            var gamma = row("Gamma");
            app.OnMain(() => gamma.TogglePin.Execute(gamma));
            // Pinned, it heads the list.
            Assert.Equal(new[] { "Gamma", "Alpha", "Beta" }, await app.Seen(shownProjects, names => names[0] == "Gamma"));

            var answers = new Queue<bool?>(new bool?[] { null, true });
            projects.ArchiveProjectDialog.RegisterHandler(dialog => dialog.SetOutput(answers.Dequeue()));
            var alpha = row("Alpha");
            app.OnMain(() => alpha.Archive.Execute(alpha));
            app.OnMain(() => projects.IsDropDownOpen.Accept(true));
            app.OnMain(() => alpha.Archive.Execute(alpha));
            // Opened again once the archive is stored, as the user does.
            await app.Seen(Observable.Interval(TimeSpan.FromMilliseconds(50))
                .SelectMany(_ => app.DatabaseQueryFactory.Entities.GetById<Weldeza.Shared.Models.Project>(alpha.Id).Execute()), project => !project.IsActive);
            app.OnMain(() => projects.IsDropDownOpen.Accept(true));
            await app.Seen(shownProjects, names => !names.Contains("Alpha"));
            Assert.Empty(answers);

            var page = await app.Execute(() => projects.OpenProjects.Execute());
            Assert.StartsWith(WeldezaApiStandIn.Root.AbsoluteUri, page);
            await app.Synced();
            var onServer = (await app.OnServer()).Projects.ToDictionary(p => p.Name);
            Assert.Equal((false, false, true), (onServer["Alpha"].Active, onServer["Alpha"].Pinned, onServer["Gamma"].Pinned));
        }

        [Fact]
        public async Task CreateAClient()
        {
            using var app = await TestContainer.SignedIn();
            var draft = await draftOf(app);
            var projects = draft.ProjectDropDown;
            using var dropDownShown = app.OnMain(() => projects.Activator.Activate());
            var dialogs = projectDialogs(projects);
            app.OnMain(() => projects.IsDropDownOpen.Accept(true));
            await app.Seen(projects.WhenAnyValue(vm => vm.SelectedWorkspace), workspace => workspace != null);
            app.OnMain(() => projects.SearchedName = "Onboarding");
            app.OnMain(() => projects.CreateProjectClick.Execute(EntityCreationAction.ButtonClick).Subscribe());
            var dialog = await app.Seen(dialogs, _ => true);
            using var activation = app.OnMain(() => dialog.Activator.Activate());
            var clients = dialog.ClientsDropDown;

            // The first client: the list shows its empty-state row, and Enter creates the name typed.
            app.OnMain(() => dialog.ClientName = "Acme");
            await app.Seen(clients.IsCreateNewClientButtonEnabled, enabled => enabled);
            app.OnMain(() => clients.KeyPressed.Accept(DropDownKeyboardOperation.Select));
            Assert.Equal("Acme", (await app.Seen(clients.ClientSelected, client => client != null)).Name);
            // The list shows it at once, though the term stayed the same, so it is not offered again.
            // An arrow key is handled once; with one client the focus stays on it.
            await app.Seen(clients.Results, items => items.OfType<ClientDropDownItemViewModel>().Any(c => c.Name == "Acme"));
            Assert.False(await clients.IsCreateNewClientButtonEnabled.FirstAsync());
            app.OnMain(() => clients.IsOpen = true);
            app.OnMain(() => clients.KeyPressed.Accept(DropDownKeyboardOperation.Down));
            Assert.Equal(0, await clients.FocusedIndex.FirstAsync());

            // Another spelling of a client that exists offers no creation.
            app.OnMain(() => dialog.ClientName = "acme");
            await app.Seen(clients.SearchTerm, term => term == "acme");
            await app.Seen(clients.Results, items => items.OfType<ClientDropDownItemViewModel>().Any(c => c.Name == "Acme"));
            Assert.False(await clients.IsCreateNewClientButtonEnabled.FirstAsync());
            app.OnMain(() => dialog.ClientName = "Acme");
            await app.Execute(() => dialog.Save.Execute());

            Assert.Equal("Acme", await app.Seen(draft.WhenAnyValue(vm => vm.ClientName), name => name != null));
            await app.Synced();
            var onServer = await app.OnServer();
            var acme = Assert.Single(onServer.Clients);
            Assert.Equal(("Acme", acme.Id), (acme.Name, Assert.Single(onServer.Projects).ClientId));
        }

        [Fact]
        public async Task CreateAndSelectTags()
        {
            using var app = await TestContainer.SignedIn();
            var shown = timer(app);
            using var activation = app.OnMain(() => shown.Activator.Activate());
            var draft = (NonRunningTimerViewModel)await app.Seen(shown.WhenAnyValue(vm => vm.EditableTimeEntry), vm => vm is NonRunningTimerViewModel);
            var tags = draft.TagsDropDown;
            await app.Seen(tags.HasTagCreationPermission, allowed => allowed);
            app.OnMain(() => tags.IsDropDownOpen.Accept(true));

            // Each name is new, so the list shows its empty-state row; the first is created by Enter.
            foreach (var name in new[] { "urgent", "client work" })
            {
                app.OnMain(() => tags.SearchTerm = name);
                await app.Seen(tags.IsCreateNewTagButtonEnabled, enabled => enabled);
                if (name == "urgent")
                    app.OnMain(() => tags.KeyPressed.Accept(DropDownKeyboardOperation.Select));
                else
                    await app.Execute(() => tags.CreateNewTag.Execute(EntityCreationAction.ButtonClick));
                await app.Seen(draft.WhenAnyValue(vm => vm.Tags), chosen => chosen.ContainsValue(name));
            }

            // The name of a tag that exists is offered to be chosen, not created again; its row
            // takes it off the entry and puts it back.
            app.OnMain(() => tags.SearchTerm = "Urgent");
            var urgent = (await app.Seen(tags.Results, items => items.OfType<TagItemViewModel>().Count() == 1)).OfType<TagItemViewModel>().Single();
            Assert.False(await tags.IsCreateNewTagButtonEnabled.FirstAsync());
            app.OnMain(() => urgent.Toggle.Execute(null));
            await app.Seen(draft.WhenAnyValue(vm => vm.Tags), chosen => !chosen.ContainsValue("urgent"));
            app.OnMain(() => urgent.Toggle.Execute(null));
            await app.Seen(draft.WhenAnyValue(vm => vm.Tags), chosen => chosen.Count == 2);
            app.OnMain(() => tags.IsDropDownOpen.Accept(false));

            app.OnMain(() => draft.DescriptionUserInput.Accept("Fix the login page"));
            await app.Execute(() => shown.StartStop.Execute());
            var entry = await running(app, e => e != null);
            Assert.Equal(new[] { "client work", "urgent" }, entry.Tags.Select(tag => tag.Name).OrderBy(n => n));
            await app.Synced();
            var onServer = await app.OnServer();
            Assert.Equal(onServer.Tags.Select(tag => tag.Id).OrderBy(id => id), Assert.Single(onServer.TimeEntries).TagIds.OrderBy(id => id));
            Assert.Equal(2, onServer.Tags.Count);
        }
    }
}
