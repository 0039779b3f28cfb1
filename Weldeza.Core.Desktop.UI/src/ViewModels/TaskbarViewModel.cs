/*
 * Drives the desktop taskbar's Stop, Continue and New buttons and its recent, frequent and
 * favorite jump lists from reactive streams of time entries, the running entry, favorites and
 * login state. The constructor wires interactor observables into BehaviorSubjects that cache the
 * newest non-break entry, the running entry and a running flag, and the commands read those cached
 * values synchronously when they run. The button list is rebuilt whenever the login state or the
 * running flag changes and is delivered on the main scheduler. Subscriptions are collected in one
 * CompositeDisposable and end on Dispose.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using ReactiveUI;
using Weldeza.Shared;
using Weldeza.Shared.Extensions;
using System.Reactive.Subjects;
using Weldeza.Core.Analytics;
using Weldeza.Core.Desktop.UI.Navigation.DialogInteraction;
using Weldeza.Core.Desktop.UI.ViewModels.Base;
using Weldeza.Core.Extensions;
using Weldeza.Core.Interactors;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.EqualityComparers;
using Weldeza.Shared.Models.Analytics;
using Weldeza.Shared.Models.DTO;
using Weldeza.Shared.Models.Extensions;
using Weldeza.Shared.Models.JumpList;
using Weldeza.Shared.Models.Settings;
using Weldeza.Core.Services;

namespace Weldeza.Core.Desktop.UI.ViewModels
{
    public class TaskbarViewModel
        : ReactiveObject, IDisposable, ILoadableViewModel<bool>
    {
        private readonly IInteractorFactory interactorFactory;
        private readonly IPomodoroTimerService pomodoroTimerService;
        private readonly ITimeService timeService;
        private readonly IObservable<long> defaultWorkspaceId;

        private readonly BehaviorSubject<ImmutableList<TaskbarButton>> buttons =
            new BehaviorSubject<ImmutableList<TaskbarButton>>(ImmutableList<TaskbarButton>.Empty);

        /// <summary>
        /// Newest entry by start that is not a Pomodoro break; it is null before the first emission
        /// or when no such entry exists, and Continue then does nothing.
        /// </summary>
        private readonly BehaviorSubject<TimeEntry> lastTimeEntry
            = new BehaviorSubject<TimeEntry>(null);

        /// <summary>
        /// Null whenever no timer runs; Stop and New read its Value directly instead of awaiting
        /// the stream.
        /// </summary>
        private readonly BehaviorSubject<TimeEntry> runningTimeEntry
            = new BehaviorSubject<TimeEntry>(null);

        /// <summary>
        /// Derived from runningTimeEntry being non-null; it feeds button enablement and the
        /// DoNothing check in startNewTimeEntry.
        /// </summary>
        private readonly BehaviorSubject<bool> isRunning =
            new BehaviorSubject<bool>(false);

        private readonly CompositeDisposable disposable = new CompositeDisposable();

        public ReactiveCommand<Unit, Unit> New { get; }

        public ReactiveCommand<Unit, Unit> Continue { get; }

        public ReactiveCommand<Unit, Unit> Stop { get; }

        public IObservable<ImmutableList<TaskbarButton>> Buttons { get; }

        public IObservable<ImmutableList<TimeEntryJumpListItem>> RecentTimeEntries { get; }

        public IObservable<ImmutableList<TimeEntryJumpListItem>> FrequentTimeEntries { get; }

        public IObservable<ImmutableList<TimeEntryJumpListItem>> FavoriteTimeEntries { get; }

        public ViewModelInteraction<EditTimeEntryDialogViewModel, EditTimeEntryDialogViewModelInput> OpenEditTimeEntryDialog { get; }

        public TaskbarViewModel(
            RootViewModel rootViewModel,
            ITimeService timeService,
            ISchedulerProvider schedulerProvider,
            IInteractorFactory interactorFactory,
            IPomodoroTimerService pomodoroTimerService,
            bool isUserLoggedIn)
        {
            this.timeService = timeService;
            this.interactorFactory = interactorFactory;
            this.pomodoroTimerService = pomodoroTimerService;

            Buttons = buttons.AsObservable();
            // The login state is a constructor argument, so it is fixed for this instance; it is
            // wrapped as an observable so it can gate all three commands and combine with
            // isRunning.
            var isLoggedInObservable = isUserLoggedIn.EmitAsHotObservable();

            New = ReactiveCommand.CreateFromTask(startNewTimeEntry, isLoggedInObservable);
            Continue = ReactiveCommand.CreateFromTask(continueTimeEntry, isLoggedInObservable);
            Stop = ReactiveCommand.CreateFromTask(stopTimeEntry, isLoggedInObservable);

            // CombineLatest needs a value from both sources, and isRunning starts at false, so
            // buttons appear as soon as the login flag emits. For example, logged in with no timer
            // gives Stop disabled, Continue enabled and New enabled.
            Buttons = isLoggedInObservable
                .CombineLatest(isRunning, getButtons)
                .Select(buttons => buttons.ToImmutableList())
                .ObserveOn(schedulerProvider.MainScheduler)
                .ShareReplay(1);

            OpenEditTimeEntryDialog = rootViewModel.CreateInteraction<EditTimeEntryDialogViewModel, EditTimeEntryDialogViewModelInput>();

            // Feeds lastTimeEntry for the Continue command; getLastTimeEntry drops Pomodoro breaks
            // before picking the newest.
            interactorFactory.TimeEntries.ObserveAllTimeEntriesVisibleToUser(true)
                .Execute()
                .Select(getLastTimeEntry)
                .Subscribe(lastTimeEntry)
                .DisposeWith(disposable);

            // Read once per New press through Take(1), so New waits until a default workspace id
            // has been emitted.
            defaultWorkspaceId = interactorFactory.Workspaces.ObserveDefaultWorkspaceId()
                .Execute()
                .ShareReplay(1);

            interactorFactory.TimeEntries.ObserveRunningTimeEntry(true)
                .Execute()
                .ShareReplay(1)
                .Subscribe(runningTimeEntry)
                .DisposeWith(disposable);

            // DistinctUntilChanged stops a switch from one running entry to another from
            // re-emitting true and rebuilding the buttons.
            runningTimeEntry
                .Select(te => te != null)
                .DistinctUntilChanged()
                .Subscribe(isRunning)
                .DisposeWith(disposable);

            // When logged out, this empty list is merged into all three jump lists so they are
            // cleared.
            var clearRecentTimeEntriesJumpList = isLoggedInObservable
                .Where(CommonFunctions.IsFalse)
                .Select(_ => ImmutableList<TimeEntryJumpListItem>.Empty);

            // Breaks are filtered and entries grouped once here, and the result is shared by both
            // the recent and the frequent jump lists.
            var timeEntriesGroupedBy = interactorFactory.TimeEntries.ObserveAllTimeEntriesVisibleToUser(true)
                .Execute()
                .DistinctUntilChanged()
                .Select(filterOutPomodoroBreaks)
                .Select(groupTimeEntries)
                .ShareReplay(1);

            RecentTimeEntries =
                timeEntriesGroupedBy
                .Select(getRecentTimeEntries)
                .Select(convertToJumplistItems)
                .Merge(clearRecentTimeEntriesJumpList)
                .ShareReplay(1);

            FrequentTimeEntries =
                timeEntriesGroupedBy
                .Select(getFrequentTimeEntries)
                .Select(convertToJumplistItems)
                .Merge(clearRecentTimeEntriesJumpList)
                .ShareReplay(1);

            // Favorites skip the grouping step and are listed in the order the interactor returns
            // them.
            FavoriteTimeEntries =
                interactorFactory.Favorites.ObserveFavorites()
                .Execute()
                .DistinctUntilChanged()
                .Select(getFavoritesJumpListItems)
                .Merge(clearRecentTimeEntriesJumpList)
                .ShareReplay(1);
        }

        /// <summary>
        /// At most three favorites are shown, taken from the start of the list.
        /// </summary>
        private ImmutableList<TimeEntryJumpListItem> getFavoritesJumpListItems(ImmutableList<Favorite> favorites)
            => !favorites.Any() ? ImmutableList<TimeEntryJumpListItem>.Empty :
            favorites
            .Select(convertToJumpListTimeEntryDto)
            .Take(3)
            .ToImmutableList();

        /// <summary>
        /// Entries the comparer treats as equal land in one group; each group's key is a
        /// representative entry and its values are sorted newest start first, so First() on them is
        /// the latest use.
        /// </summary>
        private Dictionary<TimeEntry, IOrderedEnumerable<TimeEntry>> groupTimeEntries(IEnumerable<TimeEntry> timeEntries)
            => timeEntries
            .GroupBy(te => te, TimeEntryWithoutTimeComponentsEqualityComparer.Instance)
            .ToDictionary(
                g => g.Key,
                g => g.OrderByDescending(te => te.Start)
            );

        /// <summary>
        /// Uses the newest entry of each group. Example: A at 9:00, a matching A at 11:00 and B at
        /// 10:00 form groups A{11:00, 9:00} and B{10:00}, giving A(11:00) then B.
        /// </summary>
        private ImmutableList<TimeEntry> getRecentTimeEntries(
            Dictionary<TimeEntry, IOrderedEnumerable<TimeEntry>> timeEntriesOrderedInGroups)
            => timeEntriesOrderedInGroups
            .Select(g => g.Value.First())
            .OrderByDescending(te => te.Start)
            .Take(3)
            .ToImmutableList();

        /// <summary>
        /// Ranks groups by how many entries they hold, breaking ties by the newest start. Example:
        /// groups A and B with three entries each and C with one give A and B ordered by their
        /// latest start, then C.
        /// </summary>
        private ImmutableList<TimeEntry> getFrequentTimeEntries(
            Dictionary<TimeEntry, IOrderedEnumerable<TimeEntry>> timeEntriesOrderedInGroups)
            => timeEntriesOrderedInGroups
            .Select(g => new { TimeEntry = g.Value.First(), Count = g.Value.Count() })
            .OrderByDescending(item => item.Count)
            .ThenByDescending(item => item.TimeEntry.Start)
            .Select(item => item.TimeEntry)
            .Take(3)
            .ToImmutableList();

        private ImmutableList<TimeEntryJumpListItem> convertToJumplistItems(
            ImmutableList<TimeEntry> timeEntries)
            => timeEntries
            .Select(convertToJumpListTimeEntryDto)
            .ToImmutableList();

        /// <summary>
        /// Project, task, client, workspace and organization may be absent and pass as null; Tags
        /// is read without a null check.
        /// </summary>
        private static TimeEntryJumpListItem convertToJumpListTimeEntryDto(TimeEntry timeEntry)
            => TimeEntryJumpListItem.From(
                timeEntry.Description,
                timeEntry.Project?.Name,
                timeEntry.Task?.Name,
                timeEntry.Project?.Client?.Name,
                timeEntry.Workspace?.Name,
                timeEntry.Workspace?.Organization?.Name,
                timeEntry.Tags.Select(t => t.Name),
                timeEntry.IsBillable
            );

        /// <summary>
        /// Same mapping as for time entries, built from the fields a favorite carries.
        /// </summary>
        private static TimeEntryJumpListItem convertToJumpListTimeEntryDto(Favorite favorite)
            => TimeEntryJumpListItem.From(
                favorite.Description,
                favorite.Project?.Name,
                favorite.Task?.Name,
                favorite.Project?.Client?.Name,
                favorite.Workspace?.Name,
                favorite.Workspace?.Organization?.Name,
                favorite.Tags.Select(t => t.Name),
                favorite.IsBillable
            );

        /// <summary>
        /// Yields Stop, Continue and New in that order; Stop and Continue are never enabled
        /// together, and New is enabled whenever the user is logged in.
        /// </summary>
        private IEnumerable<TaskbarButton> getButtons(bool isLoggedIn, bool isTimeEntryRunning)
        {
            yield return new TaskbarButton(
                Resources.Stop,
                isLoggedIn && isTimeEntryRunning,
                "TaskbarButtonIconStop",
                Stop);
            yield return new TaskbarButton(
                Resources.Continue,
                isLoggedIn && !isTimeEntryRunning,
                "TaskbarButtonIconContinue",
                Continue);
            yield return  new TaskbarButton(
                Resources.New,
                isLoggedIn,
                "TaskbarButtonIconNew",
                New);
        }

        /// <summary>
        /// A running Pomodoro session takes priority: Stop skips that session and leaves the time
        /// entry alone.
        /// </summary>
        private async Task stopTimeEntry()
        {
            if (await pomodoroTimerService.IsRunning.FirstAsync())
            {
                await pomodoroTimerService.SkipRunningSession();
                return;
            }

            var timeEntry = runningTimeEntry.Value;

            // A running entry missing required fields is opened in the editor instead of being
            // stopped.
            if (timeEntry != null && timeEntry.IsAnyRequiredFieldMissing())
            {
                openRunningTimeEntryInEditor(runningTimeEntry.Value);
                return;
            }
            
            // Reached also when no entry is running; the stop interactor then runs with nothing
            // running.
            await interactorFactory
                .TimeEntries
                .StopRunningTimeEntry(TimeEntryStopOrigin.TaskbarButton)
                .Execute();
        }

        /// <summary>
        /// Continues the cached newest non-break entry by id, not the currently running one.
        /// </summary>
        private async Task continueTimeEntry()
        {
            if (lastTimeEntry.Value == null)
                return;

            await interactorFactory
                .TimeEntries
                .Continue(lastTimeEntry.Value.Id, ContinueTimeEntryMode.TaskbarContinue)
                .Execute();
        }

        private async Task startNewTimeEntry()
        {
            var preferences = await interactorFactory
                .Preferences
                .Get()
                .Execute();

            // In DoNothing mode, pressing New while a timer runs does nothing. In the other mode it
            // goes on to the checks below.
            if (isRunning.Value && preferences.StartShortcutMode == StartShortcutMode.DoNothing)
                return;

            // Even when New is allowed while a timer runs, a running entry missing required fields
            // opens the editor instead of starting a new entry.
            if (runningTimeEntry.Value?.IsAnyRequiredFieldMissing() == true)
            {
                openRunningTimeEntryInEditor(runningTimeEntry.Value);
                return;
            }

            // Awaiting Take(1) yields the first workspace id emitted by the shared stream.
            var workspaceId = await defaultWorkspaceId.Take(1);

            // The new entry has an empty description and starts at the current time.
            var timeEntryDto = CreateTimeEntryDto.From(
                workspaceId,
                "",
                timeService.CurrentDateTime);

            await interactorFactory.TimeEntries
                .Create(timeEntryDto, TimeEntryStartOrigin.TaskbarNew)
                .Execute();
        }

        /// <summary>
        /// The filter is applied here because this stream is not the one passed through
        /// filterOutPomodoroBreaks; an empty result returns null rather than calling MaxBy.
        /// </summary>
        private TimeEntry getLastTimeEntry(IEnumerable<TimeEntry> timeEntries)
        {
            timeEntries = timeEntries.Where(te => !te.IsPomodoroBreak());

            return timeEntries.Any()
                ? timeEntries.MaxBy(te => te.Start)
                : null;
        }

        private IEnumerable<TimeEntry> filterOutPomodoroBreaks(IEnumerable<TimeEntry> timeEntries)
            => timeEntries.Where(te => !te.IsPomodoroBreak());

        /// <summary>
        /// The dialog opens on the duration field with the required-fields warning forced and an
        /// extra message saying the timer can't be stopped; Subscribe with no handlers starts the
        /// interaction without waiting for its result.
        /// </summary>
        private void openRunningTimeEntryInEditor(TimeEntry timeEntry)
        {
            var timeEntryViewModel = new EditTimeEntryDialogViewModelInput(
                TimeEntryToEdit: timeEntry,
                TimeEntryIds: Array.Empty<long>(),
                DeferUpdates: false,
                ClickSource: EditTimeEntryUiElement.Duration,
                DialogMode: EditTimeEntryDialogMode.EditExistingTimeEntry,
                ForceRequiredFieldsWarning: true,
                AdditionalErrorMessage: Resources.TimerCantBeStopped
            );
            OpenEditTimeEntryDialog.Handle(timeEntryViewModel)
                .Subscribe();
        }

        /// <summary>
        /// Ends the subscriptions that feed lastTimeEntry, runningTimeEntry and isRunning.
        /// </summary>
        public void Dispose() => disposable.Dispose();
    }
}
