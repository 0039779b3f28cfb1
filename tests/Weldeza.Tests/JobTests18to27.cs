using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using ReactiveUI;
using Weldeza.Core.Desktop.UI.DropDowns;
using Weldeza.Core.Desktop.UI.ViewModels;
using Weldeza.Core.Desktop.UI.ViewModels.DropDowns.Description;
using Weldeza.Networking.Network;
using ReactiveUI.Validation.States;
using Weldeza.Shared;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Sync;
using Weldeza.Core.Desktop.UI.ViewModels.Controls;
using Weldeza.Shared.Models.Analytics;
using Weldeza.Shared.Models.DTO;
using Xunit;
using Task = System.Threading.Tasks.Task;
using TestContainer = Weldeza.Tests.DesktopUiTests.TestContainer;

namespace Weldeza.Tests
{
    /// <summary>
    /// Jobs 18-27 of the job list, each driven from the view model its window binds, as
    /// RootViewModel creates it, down to the SQLite file and the API stand-in.
    /// </summary>
    public sealed class JobTests18to27
    {
        [Fact]
        public async Task Job18AutocompleteFillsTheDraftFromAnEarlierEntry()
        {
            using var app = await TestContainer.SignedIn();
            var workspaceId = (await app.InteractorFactory.Workspaces.GetDefault().Execute()).Id;
            var project = (await app.InteractorFactory.Projects.Create(new CreateProjectDto { Name = "Website", Color = "#06aaf5", WorkspaceId = workspaceId }).Execute()).Select(created => created, _ => null);
            foreach (var (description, projectId) in new[] { ("Write the report", (long?)project.Id), ("Write tests", null), ("Read mail", null) })
                await app.InteractorFactory.TimeEntries.Create(CreateTimeEntryDto.From(workspaceId, description, DateTimeOffset.Now.AddHours(-3),
                    projectId: projectId, duration: TimeSpan.FromMinutes(10)), TimeEntryStartOrigin.ManualModeAddButton).Execute();

            var timer = onMain(app, () => app.RootViewModel.Load<TimerViewModel, TimerViewModel.Input>(new TimerViewModel.Input(TimerViewModel.VisualMode.Normal)));
            using var timerActivation = onMain(app, () => timer.Activator.Activate());
            var draft = Assert.IsType<NonRunningTimerViewModel>(timer.EditableTimeEntry);
            var dropDown = draft.DescriptionDropDown;
            using var dropDownActivation = onMain(app, () => dropDown.Activator.Activate());

            // Focus opens the drop-down, typing narrows it.
            onMain(app, () => dropDown.TryOpeningDropDown.Accept());
            onMain(app, () => draft.DescriptionUserInput.Accept("Write"));
            var suggestions = await dropDown.Results
                .Select(items => items.OfType<SuggestionsModeTimeEntryViewModel>().Select(item => item.Description).OrderBy(d => d).ToArray())
                .Until(found => found.Length == 2);
            Assert.Equal(new[] { "Write tests", "Write the report" }, suggestions);

            // A text nothing matches closes it.
            onMain(app, () => draft.DescriptionUserInput.Accept("Zebra"));
            await dropDown.IsDropDownOpen.Until(isOpen => !isOpen);

            onMain(app, () => draft.DescriptionUserInput.Accept("Write the"));
            onMain(app, () => dropDown.TryOpeningDropDown.Accept());
            await dropDown.Results.Until(items => items.OfType<SuggestionsModeTimeEntryViewModel>().Count() == 1);
            onMain(app, () => dropDown.KeyPressed.Accept(DropDownKeyboardOperation.Down));
            onMain(app, () => dropDown.KeyPressed.Accept(DropDownKeyboardOperation.Select));
            await draft.WhenAnyValue(vm => vm.ProjectName).Until(name => name == "Website");
            Assert.Equal("Write the report", draft.Description.Value);

            await onMain(app, () => timer.Start.Execute(TimeEntryStartOrigin.TimerPlayButton));
            var running = await app.InteractorFactory.TimeEntries.ObserveRunningTimeEntry().Execute().Until(entry => entry != null);
            Assert.Equal(("Write the report", project.Id), (running.Description, running.ProjectId));
        }

        [Fact]
        public async Task Job19FavouritesArePinnedStartedAndRemoved()
        {
            using var app = await TestContainer.SignedIn();
            var favorites = onMain(app, () => app.RootViewModel.Load<FavoritesViewModel>());
            using var activation = onMain(app, () => favorites.Activator.Activate());
            CreateFavoriteViewModel dialog = null;
            using var dialogHandler = favorites.CreateFavoriteDialog.RegisterHandler(context =>
            {
                dialog = favorites.CreateFavoriteDialog.GetViewModel(context.Input);
                context.SetOutput(Unit.Default);
            });

            async System.Threading.Tasks.Task<(long? id, IValidationState state)> add(string description)
            {
                await onMain(app, () => favorites.AddFavorite.Execute());
                using var dialogActivation = onMain(app, () => dialog.Activator.Activate());
                onMain(app, () => dialog.Description = description);
                await dialog.CreateFavorite.CanExecute.Until(can => can);
                var id = await onMain(app, () => dialog.CreateFavorite.Execute());
                return (id, await dialog.FavoriteValidation.ValidationChanged.Until(_ => true));
            }
            Assert.NotNull((await add("Standup")).id);
            Assert.NotNull((await add("Code review")).id);
            var duplicate = await add("Standup");
            Assert.Null(duplicate.id);
            Assert.Equal(new[] { Resources.FavoriteAlreadyExists }, duplicate.state.Text);

            var pills = await favorites.Favorites.Until(list => list.Count == 2);
            var standup = pills.Single(pill => pill.GetFormattedDescription(new Color(0, 0, 0)) == "Standup");
            await onMain(app, () => standup.Start.Execute(TimeEntryStartOrigin.FavoriteClick));
            var running = await app.InteractorFactory.TimeEntries.ObserveRunningTimeEntry().Execute().Until(entry => entry != null);
            Assert.Equal("Standup", running.Description);

            await onMain(app, () => standup.RemoveFavorite.Execute());
            var left = await favorites.Favorites.Until(list => list.Count == 1);
            Assert.Equal("Code review", left.Single().GetFormattedDescription(new Color(0, 0, 0)));
            await app.InteractorFactory.Sync.TriggerFullSync().Execute().LastOrDefaultAsync();
            Assert.Equal(new[] { "Code review" }, (await onServer(app)).Favorites.Select(favorite => favorite.Description));
        }

        /// <summary>Runs on the main event loop, where the views drive their view models.</summary>
        private static T onMain<T>(TestContainer app, Func<T> action) => Observable.Start(action, app.SchedulerProvider.MainScheduler).Wait();

        private static void onMain(TestContainer app, Action action) => Observable.Start(action, app.SchedulerProvider.MainScheduler).Wait();

        /// <summary>What the stand-in holds for the signed-in user.</summary>
        private static System.Threading.Tasks.Task<ISyncPullResponse> onServer(TestContainer app)
            => app.ApiFactory.CreateApiWith(Credentials.WithAccessToken(app.UserAccessManager.GetSavedAccessToken), app.Log, app.TimeService).SyncApi.Pull();
    }

    internal static class JobTestsObservableExtensions
    {
        private static readonly TimeSpan patience = TimeSpan.FromSeconds(20);

        /// <summary>
        /// The first value that passes, awaited off the main loop (values the view model publishes
        /// there would otherwise continue the test on it).
        /// </summary>
        public static System.Threading.Tasks.Task<T> Until<T>(this IObservable<T> values, Func<T, bool> predicate)
            => values.FirstAsync(predicate).Timeout(patience).ObserveOn(System.Reactive.Concurrency.TaskPoolScheduler.Default).ToTask();
    }
}
