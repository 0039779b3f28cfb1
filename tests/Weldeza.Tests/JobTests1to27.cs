using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using ReactiveUI;
using Weldeza.Core.Analytics;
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
using Xunit;
using Task = System.Threading.Tasks.Task;
using TestContainer = Weldeza.Tests.DesktopUiTests.TestContainer;

namespace Weldeza.Tests
{
    /// <summary>
    /// Jobs 1-27 of shared/JOBS.md, each driven from the view model its window binds, as
    /// RootViewModel creates it, down to the SQLite file and the API stand-in.
    /// </summary>
    public sealed class JobTests1to27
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

        private static async System.Threading.Tasks.Task<TimeEntry> create(TestContainer app, string description, DateTimeOffset start, TimeSpan? duration = null)
        {
            var workspaceId = (await app.InteractorFactory.Workspaces.GetDefault().Execute()).Id;
            return await app.InteractorFactory.TimeEntries.Create(CreateTimeEntryDto.From(workspaceId, description, start, duration: duration),
                TimeEntryStartOrigin.TimerPlayButton).Execute();
        }

        /// <summary>The entry rows the list shows, once there are as many as expected.</summary>
        private static async System.Threading.Tasks.Task<IList<TimeEntryByPropertiesGroupViewModel>> rows(ListViewModel list, int count)
            => (await TestContainer.First(list.TimeEntries.Select(items => items.OfType<TimeEntryByPropertiesGroupViewModel>().ToList()),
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

        private static System.Threading.Tasks.Task<TimeEntry> stored(TestContainer app, long id)
            => app.DatabaseQueryFactory.Entities.GetById<TimeEntry>(id).Execute();

        private static System.Threading.Tasks.Task<TimeEntry> running(TestContainer app, Func<TimeEntry, bool> predicate)
            => TestContainer.First(app.InteractorFactory.TimeEntries.ObserveRunningTimeEntry().Execute(), predicate);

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
                var editor = await TestContainer.First(shown.WhenAnyValue(vm => vm.EditableTimeEntry), vm => vm is EditableTimeEntryViewModel);
                Assert.Equal("Left running", await TestContainer.First(editor.Description, description => description != ""));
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
            Assert.Contains(email, await TestContainer.First(reset.WhenAnyValue(vm => vm.InstructionText), text => text != null));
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
            await TestContainer.First(screen.ShowRefreshBranch, shown => shown);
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

            var menu = app.OnMain(() => app.RootViewModel.CogwheelMenuViewModel);
            SimpleDialogViewModel asked = null;
            menu.LogoutConfirmationDialog.RegisterHandler(dialog =>
            {
                asked = menu.LogoutConfirmationDialog.GetViewModel(dialog.Input);
                dialog.SetOutput(false);
            });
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
            var draft = (NonRunningTimerViewModel)await TestContainer.First(shown.WhenAnyValue(vm => vm.EditableTimeEntry), vm => vm is NonRunningTimerViewModel);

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
            var editor = await TestContainer.First(shown.WhenAnyValue(vm => vm.EditableTimeEntry), vm => vm is EditableTimeEntryViewModel);
            Assert.Equal("Write the report", await TestContainer.First(((EditableTimeEntryViewModel)editor).Description, d => d != ""));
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
            await TestContainer.First(shown.IsRunning, isRunning => isRunning);

            await app.Execute(() => menu.Stop.Execute(TimeEntryStopOrigin.Keyboard));

            await running(app, entry => entry == null);
            await TestContainer.First(shown.WhenAnyValue(vm => vm.EditableTimeEntry), vm => vm is NonRunningTimerViewModel);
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
            var review = await create(app, "Design review", DateTimeOffset.Now.AddHours(-3), TimeSpan.FromMinutes(20));
            await create(app, "Emails", DateTimeOffset.Now.AddHours(-2), TimeSpan.FromMinutes(10));
            var list = app.OnMain(() => app.RootViewModel.Load<ListViewModel>());
            using var activation = app.OnMain(() => list.Activator.Activate());

            var row = (await rows(list, count: 2)).Single(r => r.Description == "Design review");
            app.OnMain(() => row.Continue.Execute(row));

            var continued = await running(app, entry => entry != null);
            Assert.Equal("Design review", continued.Description);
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
            var row = Assert.Single(await rows(list, count: 1));
            app.OnMain(() => row.OpenEditDialog.Execute(new EditTimeEntryDialogViewModelInput(row.TimeEntry, row.TimeEntryIds, false,
                EditTimeEntryUiElement.Description, EditTimeEntryDialogMode.EditExistingTimeEntry, true, row.SyncStatus)));
            var dialog = await TestContainer.First(dialogs, _ => true);
            using var dialogActivation = app.OnMain(() => dialog.Activator.Activate());
            var editor = dialog.EditableTimeEntry;

            void type(BehaviorRelay<bool> focus, Action typing)
                => app.OnMain(() => { focus.Accept(true); typing(); focus.Accept(false); });
            type(editor.IsDescriptionFocused, () => editor.DescriptionUserInput.Accept("Draft the quarterly plan"));
            await TestContainer.First(app.InteractorFactory.TimeEntries.ObserveAllTimeEntriesVisibleToUser().Execute(),
                entries => entries.Any(e => e.Description == "Draft the quarterly plan"));
            // Seventy-five minutes is no clock time; the duration stays.
            type(editor.IsDurationFocused, () => editor.Duration = "1:75");
            type(editor.IsDurationFocused, () => editor.Duration = "1:15");
            await app.Execute(() => dialog.Save.Execute());

            var edited = await TestContainer.First(app.InteractorFactory.TimeEntries.ObserveAllTimeEntriesVisibleToUser().Execute()
                .Select(entries => entries.Single(e => e.Id == entry.Id)), e => e.Duration != 30 * 60);
            Assert.Equal(75 * 60, edited.Duration);
            Assert.Equal("Draft the quarterly plan", edited.Description);
            Assert.Equal(entry.Start.ToUnixTimeSeconds(), edited.Start.ToUnixTimeSeconds());

            await app.Synced();
            var dbg = await stored(app, entry.Id);
            Console.WriteLine($"DBG {dbg.SyncStatus} {dbg.Duration} {dbg.ServerId} {dbg.LastSyncErrorMessage}");
            var onServer = Assert.Single((await app.OnServer()).TimeEntries);
            Assert.Equal(("Draft the quarterly plan", 75L * 60), (onServer.Description, onServer.Duration));
        }
    }
}
