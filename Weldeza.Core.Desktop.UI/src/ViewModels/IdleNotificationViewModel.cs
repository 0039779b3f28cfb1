/*
 * Backs the notification shown when a running time entry has gone idle, and offers four choices
 * for the idle stretch. The constructor captures the idle start and the running entry, then builds
 * one command per choice. Three of those commands first cut the running entry so that its duration
 * ends at the idle start. All four commands feed one CloseNotification stream, and the entry that
 * AddAsNewEntry creates is also opened in the edit dialog through the root view model's
 * interaction.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Weldeza.Core.Analytics;
using Weldeza.Core.Analytics.Events;
using Weldeza.Core.Desktop.UI.Navigation.DialogInteraction;
using Weldeza.Core.Desktop.UI.Timer;
using Weldeza.Core.Desktop.UI.ViewModels.Base;
using Weldeza.Core.Interactors;
using Weldeza.Core.Services;
using Weldeza.Shared;
using Weldeza.Shared.Analytics;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Analytics;
using Weldeza.Shared.Models.DTO;
using Weldeza.Shared.Models.Settings;
using Weldeza.Storage.Settings;
using ReactiveUI;

namespace Weldeza.Core.Desktop.UI.ViewModels
{
    public class IdleNotificationViewModel
        : ILoadableViewModel<IdleNotificationMessage>
    {
        private readonly IInteractorFactory interactorFactory;
        private readonly IAnalyticsService analyticsService;


        public DateTimeOffset IdleSince { get; }
        public IObservable<string> IdleSinceFormatted { get; }

        public TimeSpan IdleTime { get; }
        public TimeEntry RunningEntry { get; }

        public IObservable<Unit> CloseNotification { get; }

        public ReactiveCommand<Unit, Unit> KeepTime { get; }
        public ReactiveCommand<Unit, Unit> DiscardTime { get; }
        public ReactiveCommand<Unit, Unit> DiscardAndContinue { get; }
        public ReactiveCommand<Unit, TimeEntry> AddAsNewEntry { get; }

        public ViewModelInteraction<EditTimeEntryDialogViewModel, EditTimeEntryDialogViewModelInput>
            OpenEditTimeEntryDialog { get; }

        public ISettingsStorage<WindowStateSettings> IdleNotificationWindowState { get; }


        public IdleNotificationViewModel(
            IdleNotificationMessage input,
            IRootViewModel rootViewModel,
            IInteractorFactory interactorFactory,
            ILocalSettings localSettings,
            ITimeService timeService,
            IAnalyticsService analyticsService)
        {
            this.interactorFactory = interactorFactory;
            this.analyticsService = analyticsService;

            IdleSince = input.IdleSince;
            // Computed once from the clock at construction, so IdleTime does not grow while the
            // notification stays open.
            IdleTime = timeService.CurrentDateTime - input.IdleSince;
            RunningEntry = input.RunningEntry;

            KeepTime = ReactiveCommand.Create(CommonFunctions.DoNothing);
            DiscardTime = ReactiveCommand.CreateFromTask(discardTimeAndStop);
            DiscardAndContinue = ReactiveCommand.CreateFromTask(discardAndContinue);
            AddAsNewEntry = ReactiveCommand.CreateFromTask(addAsNewEntry);

            OpenEditTimeEntryDialog = rootViewModel.CreateInteraction<EditTimeEntryDialogViewModel, EditTimeEntryDialogViewModelInput>();

            // Emits once for each command execution that produces a result. AddAsNewEntry's entry
            // is mapped to Unit so that all four streams share one type.
            CloseNotification = KeepTime
                .Merge(DiscardTime)
                .Merge(DiscardAndContinue)
                .Merge(AddAsNewEntry.SelectUnit());

            // Every entry created by AddAsNewEntry is shown in the edit dialog in edit-existing
            // mode.
            AddAsNewEntry
                .Select(te => openEditView(te, EditTimeEntryDialogMode.EditExistingTimeEntry))
                .Subscribe();

            // The time is reformatted in local time on each preferences emission, so a change to
            // the time-of-day format updates the shown text.
            IdleSinceFormatted = interactorFactory
                .Preferences
                .ObserveChanges()
                .Execute()
                .Select(p => p.TimeOfDayFormat)
                .Select(timeFormat => IdleSince.ToLocalTime().Formatted(timeFormat));

            IdleNotificationWindowState = localSettings.IdleNotificationWindowState;
        }

        private async Task openEditView(TimeEntry timeEntry, EditTimeEntryDialogMode dialogMode)
        {
            // The dialog edits only this entry, with an id list of one element, and opens on the
            // description element.
            await OpenEditTimeEntryDialog.Handle(
                new EditTimeEntryDialogViewModelInput(
                    timeEntry,
                    new[] { timeEntry.Id },
                    true,
                    EditTimeEntryUiElement.Description,
                    dialogMode));
        }

        private async Task discardTimeAndStop()
        {
            // Seconds from the entry's start to the idle start, truncated by the cast. For
            // example, a start of 10:00:00 and an idle start of 10:45:30 give 2730.
            var duration = (long)(IdleSince - RunningEntry.Start).TotalSeconds;
            // A negative value means idling began before the entry started. The failure is tracked
            // and the entry is left unchanged, but callers carry on with their next step.
            if (duration < 0)
            {
                analyticsService.Track(new IdleDetectionFailedEvent(
                    Duration: duration,
                    IdleSince: IdleSince,
                    IdleTime: IdleTime,
                    RunningEntryStart: RunningEntry.Start));
                return;
            }

            // Converting through long? to Option<long?> fills Duration on the TimeEntryUpdate,
            // which the converter turns into an update DTO for RunningEntry.
            var option = (Option<long?>)(long?)duration;
            var timeEntryUpdate = TimerViewTimeEntryUpdateConverter.ToUpdateTimeEntryDto(
                new TimeEntryUpdate(Duration: option), RunningEntry);

            await interactorFactory.TimeEntries
                .Update(
                    timeEntryUpdate,
                    origin: TimeEntryChangeOrigin.IdleNotification,
                    element: TimeEntryChangeElement.Duration,
                    mode: TimeEntryMode.Running, forceSync: true
                ).Execute();
        }

        private async Task discardAndContinue()
        {
            // The duration is cut first, so the entry ends at the idle start before Continue runs
            // on the same id.
            await discardTimeAndStop();

            await interactorFactory
                .TimeEntries
                .Continue(RunningEntry.Id, ContinueTimeEntryMode.IdleNotificationDiscardAndContinue).Execute();
        }

        private async Task<TimeEntry> addAsNewEntry()
        {
            await discardTimeAndStop();

            var workspace = await interactorFactory.Workspaces.GetDefault().Execute();
            // The new entry starts at IdleSince in the default workspace, with an empty
            // description.
            var createTimeEntryDto = CreateTimeEntryDto.From(workspace.Id, "", IdleSince, false);

            return await interactorFactory
                .TimeEntries
                .Create(createTimeEntryDto, origin: TimeEntryStartOrigin.IdleNotification).Execute();
        }
    }
}
