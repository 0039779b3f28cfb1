using System;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ReactiveUI;
using Weldeza.Core.Analytics;
using Weldeza.Core.Conversions;
using Weldeza.Core.Desktop.UI.Timer;
using Weldeza.Core.Desktop.UI.Transformations;
using Weldeza.Shared;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Models;

namespace Weldeza.Core.Desktop.UI.ViewModels
{
    public partial class EditableTimeEntryViewModel
    {
        /// <summary>
        /// Whether the bound entry may be started or stopped: it is valid while no required field
        /// is missing.
        /// </summary>
        public record EditState(bool IsValid);

        /// <summary>
        /// Null until an entry is bound.
        /// </summary>
        public IObservable<EditState> State { get; private set; }

        /// <summary>
        /// Ties the properties that depend only on other properties of this view model; runs once,
        /// from the constructor.
        /// </summary>
        private void setupInternalPropertyDependencySubscriptions()
        {
            // The typed text also goes to the description drop-down, which receives every
            // keystroke.
            DescriptionUserInput.Subscribe(description =>
            {
                Description.Accept(description);
                DescriptionDropDown.Description.Accept(description);
            });

            // The duration as it was when the field got focus tells a real edit from a focus
            // change.
            IsDurationFocused
                .Where(CommonFunctions.IsTrue)
                .Subscribe(_ => durationWhenReceivedFocus.OnNext(Duration ?? ""));

            // Billable is enforced when the workspace makes billable projects force billable
            // entries and the chosen project is billable.
            projectsEnforceBillableInCurrentWorkspace
                .CombineLatest(selectedProject, (enforced, project) => enforced && project.IsBillable)
                .DistinctUntilChanged()
                .Subscribe(selectedProjectEnforcesBillable);

            // IsBillable is combined in only to recompute on each change to it; its value is
            // ignored.
            isBillableAvailableForWorkspace
                .CombineLatest(selectedProjectEnforcesBillable, this.WhenAnyValue(vm => vm.IsBillable),
                    (isAvailable, isEnforced, _) => (isAvailable, isEnforced))
                .Subscribe(billable =>
                {
                    IsBillableEnabled = getIsBillableEnabled(billable.isAvailable, billable.isEnforced);
                    BillableTooltip = getBillableTooltip(billable.isAvailable, billable.isEnforced);
                });

            // An enforcing project turns billable on.
            selectedProjectEnforcesBillable
                .Where(CommonFunctions.IsTrue)
                .Subscribe(_ => IsBillable = true);

            // Emits null while no entry is bound; EditState is a record, so DistinctUntilChanged
            // drops equal states by value.
            State = timeEntry
                .CombineLatest(this.WhenAnyValue(vm => vm.DisableStartStopButtonExecution),
                    (te, isDisabled) => te == null ? null : new EditState(!isDisabled))
                .DistinctUntilChanged();

            // The starting value is skipped so only later changes count as invitee updates.
            this.WhenAnyValue(vm => vm.InviteesServerIds)
                .Skip(1)
                .Subscribe(_ => inviteeUpdated.Accept(Unit.Default));
        }

        /// <summary>
        /// Keeps the shown values in step with the bound entry, its workspace and the clock.
        /// </summary>
        private void setupTimeEntryReadingSubscriptions(TimeEntry timeEntry, CompositeDisposable disposable)
        {
            // Created anew for each bound entry and before the subscriptions below, which read it.
            currentWorkspaceId = new BehaviorSubject<long>(timeEntry.WorkspaceId);
            initializeProperties(timeEntry);

            // Cached for formatDuration, which the clock subscription calls on every tick.
            preferences
                .Subscribe(p => durationFormat = p.DurationFormat)
                .DisposeWith(disposable);

            // Later versions of the entry refresh everything but the description being typed.
            this.timeEntry
                .Skip(1)
                .WhereNotNull()
                .ObserveOn(schedulerProvider.MainScheduler)
                .Subscribe(te =>
                {
                    if (!IsDescriptionFocused.Value)
                        Description.Accept(te.Description);
                    updatePropertiesBasedOnTimeEntryChange(te);
                    // Reaches the workspace-dependent streams only when the id differs from the
                    // last one, because of the DistinctUntilChanged below.
                    currentWorkspaceId.OnNext(te.WorkspaceId);
                })
                .DisposeWith(disposable);

            // Changes made elsewhere (sync, another window) reach the editor; a vanished entry
            // counts as deleted.
            interactorFactory.TimeEntries.ObserveAllTimeEntriesVisibleToUser().Execute()
                .Select(timeEntries => timeEntries.FirstOrDefault(te => te.Id == timeEntry.Id))
                .Skip(1)
                .ObserveOn(schedulerProvider.MainScheduler)
                .Subscribe(handleTimeEntryExternalUpdate)
                .DisposeWith(disposable);

            // A running entry's duration ticks with the clock unless the user is editing it.
            timeService.CurrentDateTimeObservable
                .Where(_ => !IsDurationFocused.Value && !StopTime.HasValue)
                .ObserveOn(schedulerProvider.MainScheduler)
                .Subscribe(now => Duration = formatDuration(getTimeElapsed(now, StartTime, StopTime).Value))
                .DisposeWith(disposable);

            // Without DistinctUntilChanged, every entry update would resubscribe the per-workspace
            // streams.
            var workspaceId = currentWorkspaceId.DistinctUntilChanged();

            // Switch drops the previous workspace's stream, so a late value for the old workspace
            // cannot overwrite the new one.
            workspaceId.Select(getIsBillableAvailableForWorkspace).Switch()
                .ObserveOn(schedulerProvider.MainScheduler)
                .Subscribe(isBillableAvailableForWorkspace.OnNext)
                .DisposeWith(disposable);

            workspaceId.Select(observeHideStartAndEndTimesPreference).Switch()
                .Subscribe(hideStartAndEndTimes.OnNext)
                .DisposeWith(disposable);

            workspaceId.Select(observeProjectsEnforceBillableForWorkspace).Switch()
                .Subscribe(projectsEnforceBillableInCurrentWorkspace.OnNext)
                .DisposeWith(disposable);

            workspaceId
                .ObserveOn(schedulerProvider.MainScheduler)
                .Subscribe(id =>
                {
                    TagsDropDown.WorkspaceId.Accept(id);
                    TimeEntrySharingDropDown.WorkspaceId.Accept(id);
                    ProjectDropDown.SelectWorkspaceById(id);
                })
                .DisposeWith(disposable);

            this.WhenAnyValue(vm => vm.StartTime).FormattedBy(preferences)
                .Subscribe(StartTimeString.Accept)
                .DisposeWith(disposable);

            // A running entry has no stop time and shows an empty string.
            this.WhenAnyValue(vm => vm.StopTime).FormattedBy(preferences, "")
                .Subscribe(StopTimeString.Accept)
                .DisposeWith(disposable);

            // The day label compares with today's date read when StartTime or preferences emit.
            this.WhenAnyValue(vm => vm.StartTime)
                .CombineLatest(preferences, (start, p) => start.LocalDateTime.ToFormattedDayString(timeService.CurrentDateTime.LocalDateTime.Date, p.DateFormat))
                .Subscribe(StartDateString.Accept)
                .DisposeWith(disposable);
        }

        /// <summary>
        /// Turns what the user does in the editor into updates: applied at once, or collected until
        /// saved when updates are deferred.
        /// </summary>
        private void setupTimeEntryEditingSubscriptions(CompositeDisposable disposable)
        {
            DescriptionDropDown.ItemSelected
                .Select(item => item.ToTimerViewTimeEntryUpdate())
                .Subscribe(TimeEntryEditedByUser.OnNext)
                .DisposeWith(disposable);

            ProjectDropDown.SelectedProject
                .Subscribe(TimeEntryEditedByUser.OnNext)
                .DisposeWith(disposable);

            TagsDropDown.TagSelection
                .Select(tag => tag.ToTimerViewTimeEntryUpdate())
                .Subscribe(TimeEntryEditedByUser.OnNext)
                .DisposeWith(disposable);

            TimeEntrySharingDropDown.InviteeSelectionChanged
                .Subscribe(TimeEntryEditedByUser.OnNext)
                .DisposeWith(disposable);

            // The starting value is skipped, and a value equal to the stored one is dropped.
            // Setting IsBillable from code therefore adds an update only when it differs from the
            // entry, as when an enforcing project turns billable on.
            this.WhenAnyValue(vm => vm.IsBillable)
                .Skip(1)
                .Where(isBillable => isBillable != currentTimeEntryValue(te => te.IsBillable))
                .Select(isBillable => new TimeEntryUpdate(IsBillable: isBillable, ChangeElement: TimeEntryChangeElement.IsBillable))
                .Subscribe(TimeEntryEditedByUser.OnNext)
                .DisposeWith(disposable);

            // Typed description and duration are applied when the field loses focus or when the
            // view asks for it.
            var descriptionCommitted = IsDescriptionFocused.Skip(1).Where(CommonFunctions.IsFalse).SelectUnit()
                .Merge(ApplyChanges.Where(element => element == EditTimeEntryUiElement.Description).SelectUnit());
            // Leaving the field without changing the text sends nothing.
            descriptionCommitted
                .Select(_ => Description.Value)
                .Where(description => description != currentTimeEntryValue(te => te.Description))
                .Select(description => new TimeEntryUpdate(Description: description, ChangeElement: TimeEntryChangeElement.Description))
                .Subscribe(TimeEntryEditedByUser.OnNext)
                .DisposeWith(disposable);

            var durationCommitted = IsDurationFocused.Skip(1).Where(CommonFunctions.IsFalse).SelectUnit()
                .Merge(ApplyChanges.Where(element => element == EditTimeEntryUiElement.Duration).SelectUnit());
            // Unchanged text or text that does not parse as a duration sends nothing.
            durationCommitted
                .Where(_ => Duration != durationWhenReceivedFocus.Value)
                .Select(_ => Duration.TryConvertToTimeSpan())
                .Where(duration => duration.HasValue)
                .Select(duration => calculateDurationUpdate(duration.Value))
                .Subscribe(TimeEntryEditedByUser.OnNext)
                .DisposeWith(disposable);

            // WithLatestFrom drops typed start times until modifyOnStartTimeChange has produced a
            // value.
            StartTimeUserInput
                .Select(TimeOfDayPeriod.ConvertStringToTimeSpan)
                .Where(time => time.HasValue)
                .WithLatestFrom(modifyOnStartTimeChange, (time, modify) => calculateStartTimeUpdate(time.Value, modify))
                .Do(_ => startStopTimesEdited.OnNext(Unit.Default))
                .Subscribe(TimeEntryEditedByUser.OnNext)
                .DisposeWith(disposable);

            StopTimeUserInput
                .Select(TimeOfDayPeriod.ConvertStringToTimeSpan)
                .Where(time => time.HasValue)
                .Select(time => calculateStopTimeUpdate(time.Value))
                .Do(_ => startStopTimesEdited.OnNext(Unit.Default))
                .Subscribe(TimeEntryEditedByUser.OnNext)
                .DisposeWith(disposable);

            // The daylight-saving adjustment runs before the update is computed; a null update is
            // dropped.
            StartDateUserInput
                .Do(adjustForDaylightSavingTime)
                .Select(calculateStartDateUpdate)
                .WhereNotNull()
                .Subscribe(TimeEntryEditedByUser.OnNext)
                .DisposeWith(disposable);

            // Concat subscribes to each returned observable only after the previous one completes,
            // keeping order. The synchronous part of applyUserUpdate still runs as each update
            // arrives.
            TimeEntryEditedByUser
                .ObserveOn(schedulerProvider.MainScheduler)
                .Select(applyUserUpdate)
                .Concat()
                .Subscribe()
                .DisposeWith(disposable);

            Stop
                .Select(createStopTimeEntryRequest)
                .Subscribe(timeEntryStoppedByUser.OnNext)
                .DisposeWith(disposable);

            // Stop requests are likewise run one at a time, in order.
            timeEntryStoppedByUser
                .Select(stopRunningEntry)
                .Concat()
                .Subscribe()
                .DisposeWith(disposable);
        }

        /// <summary>
        /// A deferred update is merged into the pending one and shown at once; otherwise it is
        /// saved straight away.
        /// </summary>
        private IObservable<Unit> applyUserUpdate(TimeEntryUpdate update)
        {
            // The selected project is updated in both modes, before the deferral check.
            update.ProjectAndTask.Match(project => selectedProject.OnNext(SelectedProject.FromProjectUpdate(project)), () => { });

            if (!DeferUpdates)
                return performTimeEntryUpdate(update);

            // The merged update carries the latest change element, not the first.
            var pendingUpdate = deferredTimeEntryUpdate.Value.CombineWith(update) with { ChangeElement = update.ChangeElement };
            deferredTimeEntryUpdate.OnNext(pendingUpdate);
            // Tells the view whether the pending update still differs from the bound entry.
            anyDeferredUpdatesToSave.OnNext(pendingUpdate.IsEditingTimeEntry(timeEntry.Value));
            showUpdate(update);
            // FromAsync starts the required-field check only when Concat subscribes to it.
            return Observable.FromAsync(() => checkRequiredFields(pendingUpdate));
        }

        /// <summary>
        /// Shows a not yet saved update in the editor's properties.
        /// </summary>
        private void showUpdate(TimeEntryUpdate update)
        {
            update.Description.Match(description => Description.Accept(description), () => { });
            update.IsBillable.Match(isBillable => IsBillable = isBillable, () => { });
            update.ProjectAndTask.Match(project =>
            {
                ProjectName = project.Name;
                ProjectColor = project.Color;
                ClientName = project.ClientName;
                TaskName = project.Task?.Name;
            }, () => { });
            // Each tag in the update toggles: a present id is removed and an absent one added.
            // Tags {1} with updates for 1 and 2 give {2}.
            update.Tags.Match(tags => Tags = tags.TagUpdates.Aggregate(Tags,
                (current, tag) => current.ContainsKey(tag.Id) ? current.Remove(tag.Id) : current.Add(tag.Id, tag.Name)), () => { });
            update.Sharing.Match(sharing => InviteesServerIds = sharing.InviteesServerIds, () => { });
            update.StartTime.Match(start => StartTime = start, () => { });
            // Duration is in seconds, and null means running. A start of 10:00 with 5400 gives a
            // stop of 11:30.
            update.Duration.Match(duration => StopTime = duration.HasValue ? StartTime.AddSeconds(duration.Value) : null, () => { });
        }

        /// <summary>
        /// A running entry keeps running, so a typed duration moves its start; a stopped entry keeps
        /// its start and gets the new duration.
        /// </summary>
        private TimeEntryUpdate calculateDurationUpdate(TimeSpan duration)
            => StopTime.HasValue
                ? new TimeEntryUpdate(Duration: (long)duration.TotalSeconds, ChangeElement: TimeEntryChangeElement.Duration)
                : new TimeEntryUpdate(StartTime: timeService.CurrentDateTime - duration, ChangeElement: TimeEntryChangeElement.Duration);

        /// <summary>
        /// With no bound entry the mode is Stopped.
        /// </summary>
        private TimeEntryMode currentTimeEntryMode
            => timeEntry.Value?.IsRunning == true ? TimeEntryMode.Running : TimeEntryMode.Stopped;

        /// <summary>
        /// With no bound entry the result is default, so the comparisons above treat the stored
        /// value as false or null.
        /// </summary>
        private T currentTimeEntryValue<T>(Func<TimeEntry, T> selector)
            => timeEntry.Value == null ? default : selector(timeEntry.Value);
    }
}
