/*
 * Edits one time entry, or a group of entries, for the desktop UI. The entry lives in a
 * BehaviorSubject, its fields are copied into reactive properties for binding, and user edits
 * become TimeEntryUpdate values that a converter turns into DTOs for the interactor factory. The
 * constructor loads the dropdown child view models, creates the commands and wires the workspace
 * and preference streams. BindToTimeEntry must then be called to publish an entry and attach its
 * subscriptions; the caller owns the returned disposable. Required-field flags are recomputed from
 * workspace settings whenever the entry or the workspaces change, and they drive the start/stop
 * button and its tooltip.
 */
using System;
using System.Collections;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Weldeza.Core.Analytics;
using Weldeza.Core.Conversions;
using Weldeza.Core.Desktop.UI.DropDowns.Project;
using Weldeza.Core.Desktop.UI.DropDowns.Tags;
using Weldeza.Core.Desktop.UI.DropDowns.TimeEntrySharing;
using Weldeza.Core.Desktop.UI.Navigation.DialogInteraction;
using Weldeza.Core.Desktop.UI.Timer;
using Weldeza.Core.Desktop.UI.TimeEntryGrouping;
using Weldeza.Core.Desktop.UI.ViewModels.Base;
using Weldeza.Core.Desktop.UI.ViewModels.DropDowns.Description;
using Weldeza.Core.Interactors;
using Weldeza.Core.Sync;
using Weldeza.Shared;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Extensions.Reactive;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Analytics;
using Weldeza.Shared.Models.DTO;
using Weldeza.Shared.Models.EqualityComparers;
using Weldeza.Shared.Models.Extensions;
using Weldeza.Shared.Models.Settings;
using Weldeza.Shared.Models.Sync;
using Weldeza.Storage.Settings;

namespace Weldeza.Core.Desktop.UI.ViewModels
{
    public partial class EditableTimeEntryViewModel : ReactiveObject, ILoadableViewModel<EditableTimeEntryViewModel.Input>, IEditableTimeEntryViewModel, ITagSelectionProvider
    {
        /// <summary>
        /// Carries the creation origin, which the constructor forwards to the project and tags
        /// dropdowns.
        /// </summary>
        public record Input(EntityCreationOrigin EntityCreationOrigin);

        /// <summary>
        /// Starts as null, so subscribers filter nulls out. Each successful update, and each
        /// external change that passes shouldPerformExternalUpdate, replaces it through OnNext, and
        /// that triggers the required-field checks again.
        /// </summary>
        private readonly BehaviorSubject<TimeEntry> timeEntry = new BehaviorSubject<TimeEntry>(null);
        /// <summary>
        /// Read with ?. in getProjectsEnforceBillableInCurrentWorkspace, so while it is null no
        /// workspace matches and the enforcement flag is false.
        /// </summary>
        private BehaviorSubject<long> currentWorkspaceId;

        private readonly IInteractorFactory interactorFactory;
        private readonly ISchedulerProvider schedulerProvider;
        private readonly ITimeService timeService;

        /// <summary>
        /// Duration text taken when the duration field got focus; createStopTimeEntryRequest
        /// compares against it to see whether the user typed a new duration.
        /// </summary>
        private readonly BehaviorSubject<string> durationWhenReceivedFocus = new BehaviorSubject<string>("");
        private readonly Subject<StopTimeEntryRequest> timeEntryStoppedByUser = new Subject<StopTimeEntryRequest>();
        private readonly Subject<Unit> timeEntryWasDeleted = new Subject<Unit>();
        private readonly IObservable<Preferences> preferences;
        private readonly IObservable<ModifyOnStartTimeChange> modifyOnStartTimeChange;

        /// <summary>
        /// The pending update read by SaveDeferredUpdate, UpdateTimeEntry and CreateNewTimeEntry;
        /// it starts as an empty TimeEntryUpdate.
        /// </summary>
        private readonly BehaviorSubject<TimeEntryUpdate> deferredTimeEntryUpdate
            = new BehaviorSubject<TimeEntryUpdate>(new TimeEntryUpdate());

        /// <summary>
        /// Exposed through HasAnyDeferredUpdatesToSave; SaveDeferredUpdate returns without saving
        /// while this is false.
        /// </summary>
        private readonly BehaviorSubject<bool> anyDeferredUpdatesToSave
            = new BehaviorSubject<bool>(false);

        private readonly BehaviorSubject<Unit> startStopTimesEdited = new BehaviorSubject<Unit>(Unit.Default);
        private readonly BehaviorRelay<Unit> inviteeUpdated = new BehaviorRelay<Unit>(Unit.Default);
        private readonly EntityCreationOrigin entityCreationOrigin;

        /// <summary>
        /// Ids set by SetIdsForGroupEditing. A null array or a single id keeps the single-entry
        /// paths; two or more switch updates and deletes to the group paths.
        /// </summary>
        private long[] timeEntryGroupIds;
        /// <summary>
        /// Format that formatDuration uses for every Duration string it builds.
        /// </summary>
        private DurationFormat durationFormat = DurationFormat.Classic;

        public DescriptionDropDownViewModel DescriptionDropDown { get; }
        public ProjectDropDownViewModel ProjectDropDown { get; }
        public TagsDropDownViewModel TagsDropDown { get; }
        public TimeEntrySharingDropDownViewModel TimeEntrySharingDropDown { get; }

        public BehaviorRelay<string> Description { get; } = new BehaviorRelay<string>("");
        public Relay<string> DescriptionUserInput { get; } = new Relay<string>();

        [Reactive]
        public string ProjectName { get; private set; }

        [Reactive]
        public string ProjectColor { get; private set; }

        [Reactive]
        public string TaskName { get; private set; }

        [Reactive]
        public string ClientName { get; private set; }

        [Reactive]
        public ImmutableDictionary<long, string> Tags { get; private set; } = ImmutableDictionary<long, string>.Empty;

        [Reactive]
        public ImmutableHashSet<long> InviteesServerIds { get; private set; } = ImmutableHashSet<long>.Empty;

        [Reactive]
        public bool IsBillableEnabled { get; private set; }

        [Reactive]
        public bool IsBillable { get; set; }

        [Reactive]
        public string BillableTooltip { get; set; } = null;

        [Reactive]
        public string Duration { get; set; }

        [Reactive]
        public int InviteesCount { get; set; }

        [Reactive]
        public DateTimeOffset StartTime { get; set; }

        [Reactive]
        public bool IsRequiredDescriptionMissing { get; set; }

        [Reactive]
        public bool IsRequiredProjectMissing { get; set; }

        [Reactive]
        public bool IsRequiredTaskMissing { get; set; }

        [Reactive]
        public bool IsRequiredProjectOrTaskMissing { get; set; }

        [Reactive]
        public bool IsRequiredTagMissing { get; set; }

        [Reactive]
        public bool DisableStartStopButtonExecution { get; private set; }

        [Reactive]
        public string RequiredFieldsMissingTooltip { get; private set; } = null;

        public BehaviorRelay<string> StartTimeString { get; } = new BehaviorRelay<string>("");
        public BehaviorRelay<string> StartDateString { get; } = new BehaviorRelay<string>("");
        public Relay<string> StartTimeUserInput { get; } = new Relay<string>();

        [Reactive]
        public DateTimeOffset? StopTime { get; set; }

        public BehaviorRelay<string> StopTimeString { get; } = new BehaviorRelay<string>("");
        public Relay<string> StopTimeUserInput { get; } = new Relay<string>();
        public Relay<DateTime> StartDateUserInput { get; } = new Relay<DateTime>();

        public ISubject<TimeEntryUpdate> TimeEntryEditedByUser { get; } = new Subject<TimeEntryUpdate>();
        public ISubject<TimeEntryStopOrigin> Stop { get; } = new Subject<TimeEntryStopOrigin>();
        public Relay<EditTimeEntryUiElement> ApplyChanges { get; } = new Relay<EditTimeEntryUiElement>();
        public BehaviorRelay<bool> IsDescriptionFocused { get; } = new BehaviorRelay<bool>(false);
        public BehaviorRelay<bool> IsDurationFocused { get; } = new BehaviorRelay<bool>(false);

        /// <summary>
        /// When true, SaveDeferredUpdate may send the pending update; when false it returns at
        /// once.
        /// </summary>
        public bool DeferUpdates { get; set; } = false;
        /// <summary>
        /// A null array gives a null length, and null &gt; 1 is false, so an unset array counts as
        /// single-entry mode.
        /// </summary>
        public bool IsTimeEntryGroup => timeEntryGroupIds?.Length > 1;
        public TimeEntry TimeEntry => timeEntry.Value;

        public DeleteTimeEntryDialogInteraction DeleteTimeEntryDialog { get; } =
            new DeleteTimeEntryDialogInteraction();

        public ReactiveCommand<Unit, bool> DeleteTimeEntryCommand { get; }
        public IObservable<Unit> TimeEntryWasDeleted { get; }
        public ReactiveCommand<Unit, SyncState> ForceSync { get; }
        public ReactiveCommand<bool, Unit> UpdateTimeEntry { get; }
        private readonly BehaviorSubject<bool> hideStartAndEndTimes = new BehaviorSubject<bool>(false);
        private readonly BehaviorSubject<bool> isBillableAvailableForWorkspace = new BehaviorSubject<bool>(false);
        /// <summary>
        /// Fed from the workspaces stream in the constructor, and only when the value changes.
        /// </summary>
        private readonly BehaviorSubject<bool> projectsEnforceBillableInCurrentWorkspace = new BehaviorSubject<bool>(false);
        private readonly BehaviorSubject<bool> selectedProjectEnforcesBillable = new BehaviorSubject<bool>(false);
        /// <summary>
        /// Starts as NoProject and is replaced from the bound entry's project in
        /// updatePropertiesBasedOnTimeEntryChange.
        /// </summary>
        private readonly BehaviorSubject<SelectedProject> selectedProject = new BehaviorSubject<SelectedProject>(SelectedProject.NoProject);

        public IObservable<bool> HideStartAndEndTimes { get; }


        /// <summary>
        /// A null Id with IsBillable false stands for no project. FromProject accepts a null
        /// project, while FromProjectUpdate reads the update object directly and needs it to be
        /// non-null.
        /// </summary>
        private record SelectedProject(long? Id, bool IsBillable)
        {
            public static SelectedProject NoProject => new SelectedProject(default, false);

            public static SelectedProject FromProject(Project project)
                => new SelectedProject(project?.Id, project?.IsBillable ?? false);
            
            public static SelectedProject FromProjectUpdate(TimeEntryUpdate.ProjectUpdate project)
                => new SelectedProject(project.Id, project.IsBillable ?? false);
        }

        /// <summary>
        /// rootViewModel builds the four dropdown view models. The subscriptions made here outlive
        /// any single BindToTimeEntry call, because they are not added to the disposable that call
        /// returns.
        /// </summary>
        public EditableTimeEntryViewModel(
            IRootViewModel rootViewModel,
            IInteractorFactory interactorFactory,
            ISchedulerProvider schedulerProvider,
            ITimeService timeService,
            ISyncManager syncManager,
            Input input)
        {
            Ensure.Argument.IsNotNull(rootViewModel, nameof(rootViewModel));
            Ensure.Argument.IsNotNull(interactorFactory, nameof(interactorFactory));
            Ensure.Argument.IsNotNull(schedulerProvider, nameof(schedulerProvider));
            Ensure.Argument.IsNotNull(timeService, nameof(timeService));

            this.interactorFactory = interactorFactory;
            this.schedulerProvider = schedulerProvider;
            this.timeService = timeService;

            entityCreationOrigin = input.EntityCreationOrigin;

            DescriptionDropDown = rootViewModel.Load<DescriptionDropDownViewModel>();

            ProjectDropDown = rootViewModel.Load<ProjectDropDownViewModel, ProjectDropDownViewModel.Input>(
                new ProjectDropDownViewModel.Input(entityCreationOrigin, 
                    ProjectDropDownViewModel.ShowNoProjectItemIn.AllWorkspaces));

            // isTagSelected lets the tags dropdown mark the tags that are already in Tags.
            TagsDropDown = rootViewModel.Load<TagsDropDownViewModel, TagsDropDownViewModel.Input>(
                new TagsDropDownViewModel.Input(isTagSelected, entityCreationOrigin));

            // isUserAccountSelected marks accounts whose ServerId is in InviteesServerIds, and
            // inviteeUpdated goes to the sharing dropdown together with it.
            TimeEntrySharingDropDown =  rootViewModel.Load<TimeEntrySharingDropDownViewModel, TimeEntrySharingDropDownViewModel.Input>(
                new TimeEntrySharingDropDownViewModel.Input(isUserAccountSelected, inviteeUpdated));

            // The command yields true only when the deletion was carried out.
            DeleteTimeEntryCommand = ReactiveCommand.CreateFromTask(tryDeleteTimeEntry);
            // Deletion notifications are delivered on the main scheduler whichever thread raised
            // them.
            TimeEntryWasDeleted = timeEntryWasDeleted.ObserveOn(schedulerProvider.MainScheduler);
            ForceSync = ReactiveCommand.CreateFromObservable(() => syncManager.ForceFullSync(SyncRequestOrigin.Manual));
            UpdateTimeEntry = ReactiveCommand.CreateFromTask<bool>(updateTimeEntry);

            setupInternalPropertyDependencySubscriptions();

            // ShareReplay(1) lets a single preferences subscription serve every derived stream and
            // hands the latest value to late subscribers.
            preferences = interactorFactory.Preferences.ObserveChanges().Execute().ShareReplay(1);

            modifyOnStartTimeChange = preferences.Select(p => p.ModifyOnStartTimeChange).ShareReplay(1);

            HideStartAndEndTimes = hideStartAndEndTimes.AsObservable();

            // Shared so that the billable check and the required-field check below use one
            // workspace subscription.
            var workspaces = interactorFactory.Workspaces.ObserveChanges(true).Execute()
                .ObserveOn(schedulerProvider.MainScheduler)
                .ShareReplay(1);

            // Recomputes the enforcement flag on each workspace change; DistinctUntilChanged stops
            // equal values from being pushed again.
            workspaces.Select(getProjectsEnforceBillableInCurrentWorkspace)
                .DistinctUntilChanged()
                .ObserveOn(schedulerProvider.MainScheduler)
                .Subscribe(projectsEnforceBillableInCurrentWorkspace);

            // Pairs each non-null entry with the latest workspace list and looks up the entry's
            // workspace by id. If no workspace matches, the null is passed on and
            // checkRequiredFields returns without doing anything.
            timeEntry.Where(CommonFunctions.NotNull)
                .CombineLatest(workspaces, (te, workspaces) => (te, workspaces.FirstOrDefault(w => w.Id == te.WorkspaceId)))
                .ObserveOn(schedulerProvider.MainScheduler)
                .Subscribe(tuple => checkRequiredFields(tuple.te, tuple.Item2));

            // This second path uses the entry's own Workspace property, so required fields are
            // checked even before the workspaces stream has emitted.
            timeEntry.DistinctUntilChanged()
                .Where(CommonFunctions.NotNull)
                .ObserveOn(schedulerProvider.MainScheduler)
                .Subscribe(te => checkRequiredFields(te, te.Workspace));
        }

        /// <summary>
        /// Example: with currentWorkspaceId at 5 and workspace 5 enforcing billable this gives
        /// true; with no match, or a null subject, it gives false.
        /// </summary>
        private bool getProjectsEnforceBillableInCurrentWorkspace(IImmutableList<Workspace> workspaces)
                    => workspaces.FirstOrDefault(ws => ws.Id == currentWorkspaceId?.Value)?.ProjectsEnforceBillable ?? false;

        /// <summary>
        /// The entry is published before the subscriptions are set up, so the reading subscriptions
        /// already see it. Every subscription made here goes into one CompositeDisposable, and each
        /// call creates a separate set.
        /// </summary>
        public IDisposable BindToTimeEntry(TimeEntry timeEntry)
        {
            var disposable = new CompositeDisposable();
            this.timeEntry.OnNext(timeEntry);

            setupTimeEntryReadingSubscriptions(timeEntry, disposable);
            setupTimeEntryEditingSubscriptions(disposable);
            setupOtherSubscriptions(disposable);

            return disposable;
        }

        public bool HasAnyDeferredUpdatesToSave()
            => anyDeferredUpdatesToSave.Value;

        /// <summary>
        /// Both guards must pass. performTimeEntryUpdateImpl then chooses between the group and
        /// single paths, and the single path forces a sync.
        /// </summary>
        public async Task SaveDeferredUpdate()
        {
            if (!DeferUpdates) return;
            if (!HasAnyDeferredUpdatesToSave()) return;

            await performTimeEntryUpdateImpl(deferredTimeEntryUpdate.Value, TimeEntryChangeOrigin.SingleTimeEntryEditor, currentTimeEntryMode);
        }

        /// <summary>
        /// The pending update is merged with the current entry into a create DTO, whatever
        /// DeferUpdates says. When the hide-start-and-end-times preference is on, the start moves
        /// to 00:00 local on the same date.
        /// </summary>
        public async Task CreateNewTimeEntry()
        {
            var timeEntryUpdate = deferredTimeEntryUpdate.Value;
            var createTimeEntryDto = TimerViewTimeEntryUpdateConverter.ToCreateTimeEntryDto(timeEntryUpdate, timeEntry.Value);

            if (hideStartAndEndTimes.Value)
            {
                createTimeEntryDto = setStartTimeToMidnight(createTimeEntryDto);
            }

            await interactorFactory.TimeEntries.Create(createTimeEntryDto, TimeEntryStartOrigin.ManualModeAddButton)
                .Execute();
        }

        /// <summary>
        /// Always takes the single-entry path, even when group ids are set, and passes on the
        /// caller's forceSync choice.
        /// </summary>
        private async Task updateTimeEntry(bool forceSync)
        {
            var timeEntryUpdate = deferredTimeEntryUpdate.Value;
            await performSingleTimeEntryUpdate(timeEntryUpdate, TimeEntryChangeOrigin.SingleTimeEntryEditor, currentTimeEntryMode, forceSync);
        }

        /// <summary>
        /// Keeps InviteesCount equal to the size of InviteesServerIds for as long as the binding
        /// lasts.
        /// </summary>
        private void setupOtherSubscriptions(CompositeDisposable disposable)
        {
            this.WhenAnyValue(vm => vm.InviteesServerIds)
                .Subscribe(u => InviteesCount = u.Count)
                .DisposeWith(disposable);
        }

        /// <summary>
        /// Example: available and enforced with IsBillable true gives false, so the flag is locked
        /// on. Enforced with IsBillable false gives true, so the user can turn it on. Not available
        /// always gives false.
        /// </summary>
        private bool getIsBillableEnabled(bool isBillableAvailable, bool isBillableEnforced)
        {
            return isBillableAvailable && (!isBillableEnforced || !IsBillable);
        }

        /// <summary>
        /// The plan check comes first, so a workspace without billable rates shows that message
        /// even on a project that enforces billable.
        /// </summary>
        private string getBillableTooltip(bool isBillableAvailable, bool isBillableEnforced)
        {
            if (!isBillableAvailable)
                return Resources.BillableRatesNotOnYourPlan;

            if (isBillableEnforced)
                return Resources.BillableFlagIsAlwaysOnForThisProject;

            return Resources.Billable;
        }

        /// <summary>
        /// A null entry from outside means the entry is gone and raises the deletion notification;
        /// any other entry is applied only if it differs from the current one.
        /// </summary>
        private void handleTimeEntryExternalUpdate(TimeEntry te)
        {
            if (te == null)
                timeEntryWasDeleted.OnNext(Unit.Default);

            else if (shouldPerformExternalUpdate(te))
                timeEntry.OnNext(te);
        }

        /// <summary>
        /// Entries that count as equal under the start-time tolerance comparer are skipped, so no
        /// OnNext happens and bound fields are not refreshed.
        /// </summary>
        private bool shouldPerformExternalUpdate(TimeEntry externalTimeEntry)
        {
            var internalTimeEntry = timeEntry.Value;
            if (internalTimeEntry == null) return true;

            return !TimeEntryWithStartTimeToleranceEqualityComparer
                .Instance.Equals(internalTimeEntry, externalTimeEntry);
        }

        /// <summary>
        /// The input is a time of day without seconds, so the current seconds are added back.
        /// Example: StartTime 09:15:42 and input 08:30 give 08:30:42 on the same local date. For a
        /// running entry whose new start would be in the future, the result is moved back one day.
        /// When the preference is Duration and the stop is not before the new start, the stop stays
        /// fixed: a stop at 10:00:00 gives 5358 s.
        /// </summary>
        private TimeEntryUpdate calculateStartTimeUpdate(TimeSpan newStartTimeInput, ModifyOnStartTimeChange modifyOnStartTimeChange)
        {
            newStartTimeInput += TimeSpan.FromSeconds(StartTime.Second);

            var newStartTime = StartTime.WithLocalTime(newStartTimeInput);
            if (!StopTime.HasValue && newStartTime > timeService.CurrentDateTime)
            {
                var newStartAdjustedForDaylightSavingTime = newStartTime.Subtract(TimeSpan.FromDays(1));
                return new TimeEntryUpdate(
                    StartTime: newStartAdjustedForDaylightSavingTime,
                    ChangeElement: TimeEntryChangeElement.StartTime);
            }

            if (modifyOnStartTimeChange == ModifyOnStartTimeChange.Duration
                && StopTime is { } stopTimeValue && stopTimeValue >= newStartTime)
            {
                // This may move StopTime onto the new start's date, and the duration below is
                // computed from the adjusted StopTime.
                adjustStopDateForStartTime(newStartTime);

                return new TimeEntryUpdate(
                    StartTime: newStartTime,
                    Duration: (long?)(StopTime.Value - newStartTime).TotalSeconds,
                    ChangeElement: TimeEntryChangeElement.StartTime);
            }

            return new TimeEntryUpdate(
                StartTime: newStartTime,
                ChangeElement: TimeEntryChangeElement.StartTime);
        }

        /// <summary>
        /// Needs StopTime to have a value. If the stop falls on a later local date but its time of
        /// day is not earlier than the start's, it moves onto the start's date and keeps its time.
        /// Example: start Mon 08:00 and stop Tue 10:00 give a stop of Mon 10:00. A stop at exactly
        /// midnight becomes the following midnight.
        /// </summary>
        private void adjustStopDateForStartTime(DateTimeOffset startTime)
        {
            var stopTimeValue = StopTime.Value;
            var startLocalTime = startTime.LocalDateTime;
            var stopLocalTime = stopTimeValue.LocalDateTime;

            if (startLocalTime.TimeOfDay <= stopLocalTime.TimeOfDay &&
                startLocalTime.Date < stopLocalTime.Date)
            {
                var newDateTime = startTime.Date.Add(stopTimeValue.TimeOfDay == TimeSpan.Zero
                    ? TimeSpan.FromDays(1)
                    : stopTimeValue.TimeOfDay);

                StopTime = new DateTimeOffset(newDateTime, stopTimeValue.Offset);
            }
        }

        /// <summary>
        /// Keeps the stop's seconds, or 0 for a running entry, and places the stop on the start's
        /// local date. If that is earlier than the start, it rolls to the next day. Example: start
        /// 22:00:00 and input 01:30 give 01:30 the next day, a duration of 12600 s. Only Duration
        /// is set.
        /// </summary>
        private TimeEntryUpdate calculateStopTimeUpdate(TimeSpan newStopTimeInput)
        {
            newStopTimeInput += TimeSpan.FromSeconds(StopTime?.Second ?? 0);

            var newStopTime = StartTime.WithLocalTime(newStopTimeInput);
            if (newStopTime < StartTime)
                newStopTime = newStopTime.AddDays(1);

            var duration = (long)(newStopTime - StartTime).TotalSeconds;
            return new TimeEntryUpdate(
                Duration: duration,
                ChangeElement: TimeEntryChangeElement.StopTime);
        }

        /// <summary>
        /// Returns null when a running entry would start in the future, so callers must handle a
        /// null update.
        /// </summary>
        private TimeEntryUpdate calculateStartDateUpdate(DateTime newStartDateInput)
        {
            var newStartTime = StartTime.WithLocalDate(newStartDateInput);
            if (!StopTime.HasValue && newStartTime > timeService.CurrentDateTime)
                return null;

            return new TimeEntryUpdate(
                StartTime: newStartTime,
                ChangeElement: TimeEntryChangeElement.StartTime);
        }

        /// <summary>
        /// When the extension reports a daylight-saving difference between the old and new dates,
        /// start and stop shift by the same amount, so the length is kept.
        /// </summary>
        private void adjustForDaylightSavingTime(DateTime newStartDateInput)
        {
            var startDate = StartTime.LocalDateTime.Date;

            if (startDate.GetDaylightSavingTimeAdjustment(newStartDateInput) is not { } daylightSavingTimeAdjustment)
                return;

            StartTime += daylightSavingTimeAdjustment;

            if (!StopTime.HasValue)
                return;

            StopTime += daylightSavingTimeAdjustment;
        }

        /// <summary>
        /// The description goes into the request only when its field has focus and the text differs
        /// from the entry. A duration that was changed while focused and parses becomes a start
        /// that far before now; 90 minutes gives a start 90 minutes ago. Unchanged or unparseable
        /// input gives None.
        /// </summary>
        private StopTimeEntryRequest createStopTimeEntryRequest(TimeEntryStopOrigin stopOrigin)
        {
            var description = IsDescriptionFocused.Value && Description.Value != timeEntry.Value.Description
                ? Description.Value
                : Option<string>.None;

            var startTime = (IsDurationFocused.Value && Duration != durationWhenReceivedFocus.Value)
                ? Duration
                : Option<string>.None;

            var updatedStartTime = startTime
                .SelectMany(durationString => durationString.TryConvertToTimeSpan() is { } duration
                    ? duration
                    : Option<TimeSpan>.None)
                .Select(duration => timeService.CurrentDateTime - duration);

            return new StopTimeEntryRequest(stopOrigin, description, updatedStartTime);
        }

        /// <summary>
        /// Duration for a running entry is computed from now minus start; for a stopped entry it
        /// comes from updatePropertiesBasedOnTimeEntryChange.
        /// </summary>
        private void initializeProperties(TimeEntry timeEntry)
        {
            Description.Accept(timeEntry.Description);
            updatePropertiesBasedOnTimeEntryChange(timeEntry);

            if (timeEntry.IsRunning)
                Duration = formatDuration(timeService.CurrentDateTime - timeEntry.Start);

            initializeRequiredProperties(timeEntry);
        }

        /// <summary>
        /// A stopped entry must have a Duration value, because the cast of a null nullable throws.
        /// Tags and invitees are copied into immutable collections, so the selection predicates
        /// read a snapshot.
        /// </summary>
        private void updatePropertiesBasedOnTimeEntryChange(TimeEntry timeEntry)
        {
            updateProjectProperties(timeEntry.Project);
            TaskName = timeEntry.Task?.Name;
            Tags = timeEntry.Tags.ToImmutableDictionary(tag => tag.Id, tag => tag.Name);
            InviteesServerIds = timeEntry.SharedWithServerUserIds.ToImmutableHashSet();
            selectedProject.OnNext(SelectedProject.FromProject(timeEntry.Project));

            IsBillable = timeEntry.IsBillable;
            StartTime = timeEntry.Start;
            StopTime = timeEntry.StopTime();

            if (!timeEntry.IsRunning)
                Duration = formatDuration(TimeSpan.FromSeconds((double)timeEntry.Duration));
        }

        private void updateProjectProperties(Project project)
        {
            ProjectName = project?.Name;
            ProjectColor = project?.Color;
            ClientName = project?.Client?.Name;
        }

        /// <summary>
        /// Uses the entry's own Workspace property and copies its tag ids into an array for the
        /// emptiness check.
        /// </summary>
        private void initializeRequiredProperties(TimeEntry timeEntry)
            => updateRequiredProperties(
                timeEntry.Workspace,
                timeEntry.Description,
                timeEntry.ProjectId,
                timeEntry.TaskId,
                timeEntry.TagsIds.ToArray());

        /// <summary>
        /// A flag is set only when its field is empty and the workspace requires it, so a null
        /// workspace requires nothing. The combined flags decide whether the start/stop button is
        /// disabled and whether a tooltip is built.
        /// </summary>
        private async Task updateRequiredProperties(
            Workspace workspace,
            string description,
            long? projectId,
            long? taskId,
            long[] tagsIds)
        {
            IsRequiredDescriptionMissing = isRequiredFieldEmpty(description, workspace?.IsDescriptionRequired);
            IsRequiredProjectMissing = isRequiredFieldEmpty(projectId, workspace?.IsProjectRequired);
            var taskRequirementEnabled = workspace?.IsTaskRequired;
            // When a project is set and tasks are required, the requirement is replaced by whether
            // that project has any tasks, so a project without tasks never blocks. With no
            // project, the workspace setting stays as it is.
            if (projectId.HasValue && taskRequirementEnabled == true)
            {
                taskRequirementEnabled = await interactorFactory.Projects.HasTasks(projectId.Value).Execute();
            }
            IsRequiredTaskMissing = isRequiredFieldEmpty(taskId, taskRequirementEnabled);
            IsRequiredTagMissing = isRequiredFieldEmpty(tagsIds, workspace?.IsTagRequired);

            IsRequiredProjectOrTaskMissing = IsRequiredProjectMissing || IsRequiredTaskMissing;

            DisableStartStopButtonExecution = (IsRequiredDescriptionMissing || IsRequiredProjectOrTaskMissing) || IsRequiredTagMissing;
            RequiredFieldsMissingTooltip = DisableStartStopButtonExecution ? createRequiredTooltip() : null;
        }

        /// <summary>
        /// Builds the names of the missing fields, drops the empty ones and joins the rest with the
        /// two separators given. It returns null when nothing is missing.
        /// </summary>
        private string createRequiredTooltip()
        {
            var missingFields = new[]
            {
                IsRequiredDescriptionMissing ? Resources.Description.ToLower() : "",
                IsRequiredProjectMissing ? Resources.ProjectSingular : "",
                IsRequiredTaskMissing ? Resources.TaskSingular : "",
                IsRequiredTagMissing ? Resources.TagSingular : ""
            };

            var joinedFields = missingFields
                .Where(field => !string.IsNullOrEmpty(field))
                .Join(", ", " " + Resources.And + " ");

            if (string.IsNullOrEmpty(joinedFields))
                return null;

            return $"{Resources.FillOutRequiredFieldsToStopTheTimer}: {joinedFields}.";
        }

        /// <summary>
        /// A null DTO means there is nothing to change, so the stored entry is checked. Otherwise
        /// the DTO's workspace is fetched and the fields the entry would have after the update are
        /// checked.
        /// </summary>
        private async Task checkRequiredFields(TimeEntryUpdate timeEntryUpdate)
        {
            var updateDto = TimerViewTimeEntryUpdateConverter.ToUpdateTimeEntryDto(timeEntryUpdate, timeEntry.Value);
            if (updateDto == null)
            {
                initializeRequiredProperties(timeEntry.Value);
                return;
            }

            var workspace = await interactorFactory.Workspaces.GetById(updateDto.WorkspaceId).Execute();

            updateRequiredProperties(
                workspace,
                updateDto.Description,
                updateDto.ProjectId,
                updateDto.TaskId,
                updateDto.TagsIds);
        }

        /// <summary>
        /// Returns early when either the entry or its workspace is not known yet.
        /// </summary>
        private void checkRequiredFields(TimeEntry timeEntry, Workspace workspace)
        {
            if (timeEntry == null || workspace == null)
                return;

            updateRequiredProperties(
                workspace,
                timeEntry.Description,
                timeEntry.ProjectId,
                timeEntry.TaskId,
                timeEntry.TagsIds.ToArray());
        }

        /// <summary>
        /// Example: stopped 09:00 to 10:30 gives 1:30. Running since 09:00 at 09:20 gives 0:20. A
        /// start in the future gives zero, not a negative value.
        /// </summary>
        private static TimeSpan? getTimeElapsed(DateTimeOffset now, DateTimeOffset startTime, DateTimeOffset? stopTime)
            => stopTime != null
                ? stopTime.Value - startTime
                : now >= startTime
                    ? now - startTime
                    : TimeSpan.Zero;

        private string formatDuration(TimeSpan duration)
            => duration.ToFormattedString(durationFormat);

        /// <summary>
        /// Observable.FromAsync defers the update until subscription and reports it with the Timer
        /// origin.
        /// </summary>
        private IObservable<Unit> performTimeEntryUpdate(TimeEntryUpdate timeEntryUpdate)
        {
            return Observable.FromAsync(() => performTimeEntryUpdateImpl(timeEntryUpdate, TimeEntryChangeOrigin.Timer, currentTimeEntryMode));
        }

        /// <summary>
        /// A group update ignores origin and mode; a single update always forces a sync.
        /// </summary>
        private Task performTimeEntryUpdateImpl(
            TimeEntryUpdate timeEntryUpdate,
            TimeEntryChangeOrigin origin,
            TimeEntryMode mode)
        {
            return IsTimeEntryGroup
                ? performTimeEntryGroupUpdate(timeEntryUpdate, timeEntryGroupIds)
                : performSingleTimeEntryUpdate(timeEntryUpdate, origin, mode, forceSync: true);
        }

        /// <summary>
        /// A null DTO means there is nothing to send. After the update, only the member matching
        /// the current entry's id is published back.
        /// </summary>
        private async Task performTimeEntryGroupUpdate(TimeEntryUpdate timeEntryUpdate, long[] timeEntryIds)
        {
            var updateTimeEntryGroupDto = TimerViewTimeEntryUpdateConverter.ToUpdateTimeEntryGroupDto(timeEntryUpdate, timeEntry.Value, timeEntryIds);
            if (updateTimeEntryGroupDto == null)
                return;
            var updatedTimeEntryGroup = await interactorFactory.TimeEntries.UpdateGroup(updateTimeEntryGroupDto, TimeEntryChangeOrigin.TimeEntryGroupEditor, timeEntryUpdate.ChangeElement)
                .Execute();
            var updatedTimeEntry = updatedTimeEntryGroup.FirstOrDefault(te => te.Id == timeEntry.Value.Id);
            if (updatedTimeEntry != null)
                timeEntry.OnNext(updatedTimeEntry);
        }

        /// <summary>
        /// A null DTO skips the interactor call; a non-null result replaces the current entry.
        /// </summary>
        private async Task performSingleTimeEntryUpdate(
            TimeEntryUpdate timeEntryUpdate,
            TimeEntryChangeOrigin origin,
            TimeEntryMode mode,
            bool forceSync = true)
        {
            var updateTimeEntryDto = TimerViewTimeEntryUpdateConverter.ToUpdateTimeEntryDto(timeEntryUpdate, timeEntry.Value);
            if (updateTimeEntryDto == null)
                return;
            var updatedTimeEntry = await interactorFactory.TimeEntries.Update(updateTimeEntryDto, origin, timeEntryUpdate.ChangeElement, mode, forceSync)
                .Execute();
            if (updatedTimeEntry != null)
                timeEntry.OnNext(updatedTimeEntry);
        }

        /// <summary>
        /// Deferred until subscription, like performTimeEntryUpdate.
        /// </summary>
        private IObservable<Unit> stopRunningEntry(StopTimeEntryRequest stopRequest)
        {
            return Observable.FromAsync(() => stopRunningEntryImpl(stopRequest));
        }

        /// <summary>
        /// Does nothing if the entry is not running. Edits carried in the request are sent as a
        /// running-mode update before the stop call.
        /// </summary>
        private async Task stopRunningEntryImpl(StopTimeEntryRequest stopRequest)
        {
            if (!timeEntry.Value.IsRunning)
                return;

            if (stopRequest is var (_, description, startTime) && stopRequest.IsEditing)
            {
                var updateTimeEntryDto = TimerViewTimeEntryUpdateConverter.ToUpdateTimeEntryDto(
                    new TimeEntryUpdate(Description: description, StartTime: startTime), timeEntry.Value);
                if (updateTimeEntryDto != null)
                {
                    await interactorFactory.TimeEntries
                        .Update(updateTimeEntryDto, TimeEntryChangeOrigin.Timer, TimeEntryChangeElement.StopTime, TimeEntryMode.Running)
                        .Execute();
                }
            }

            await interactorFactory.TimeEntries.StopRunningTimeEntry(stopRequest.StopOrigin).Execute();
        }

        /// <summary>
        /// Without a dialog the deletion goes ahead; a null dialog result counts as no. Tracked
        /// time runs to the stop time or to now: start 09:00, running, now 09:45 gives 2700 s. The
        /// deletion notification is raised only after the interactor finishes.
        /// </summary>
        private async Task<bool> tryDeleteTimeEntry()
        {
            long[] ids = IsTimeEntryGroup ? timeEntryGroupIds : timeEntry != null ? new[] { timeEntry.Value.Id } : Array.Empty<long>();

            bool? shouldDelete = true;

            if (this.ShouldShowDeleteTimeEntryMessage(new CurrentTimeProvider(() => timeService.CurrentDateTime)))
                shouldDelete = await DeleteTimeEntryDialog.Handle(ids.Length);

            if ((shouldDelete ?? false))
            {
                var timeEntryOrigin = IsTimeEntryGroup ? TimeEntryDeleteOrigin.EditViewGroup : TimeEntryDeleteOrigin.EditViewSingle;
                var now = StopTime ?? timeService.CurrentDateTime;
                var trackedTimeInSeconds = (long)(now - StartTime).TotalSeconds;

                await interactorFactory.TimeEntries.Delete(ids, timeEntryOrigin, trackedTimeInSeconds).Execute();
                timeEntryWasDeleted.OnNext(Unit.Default);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Predicate given to the tags dropdown; it checks by tag id against the current Tags.
        /// </summary>
        private bool isTagSelected(Tag tag)
            => Tags.ContainsKey(tag.Id);

        private bool isUserAccountSelected(UserAccount userAccount)
            => InviteesServerIds.Contains(userAccount.ServerId);

        /// <summary>
        /// The one-shot task result is turned into an observable with a single value.
        /// </summary>
        private IObservable<bool> getIsBillableAvailableForWorkspace(long id)
            => interactorFactory.Workspaces.IsFeaturePermissionAvailable(id, Feature.Billable).Execute().ToObservable();

        private IObservable<bool> observeHideStartAndEndTimesPreference(long id)
            => interactorFactory.Workspaces.ObserveHideStartAndEndTimesPreference(id).Execute();

        private IObservable<bool> observeProjectsEnforceBillableForWorkspace(long id)
            => interactorFactory.Workspaces.GetById(id)
                .Execute()
                .Select(ws => ws.ProjectsEnforceBillable)
                .ToObservable();

        /// <summary>
        /// Only stores the ids. Later calls to IsTimeEntryGroup, deletes and deferred saves read
        /// them.
        /// </summary>
        public void SetIdsForGroupEditing(long[] groupIds)
        {
            timeEntryGroupIds = groupIds;
        }

        /// <summary>
        /// Null, an empty string and an empty sequence count as empty; any other value, including
        /// an id of 0, counts as filled. Example: a null projectId with isRequired true gives true,
        /// and an empty tag array with isRequired null gives false.
        /// </summary>
        private static bool isRequiredFieldEmpty<T>(T item, bool? isRequired)
        {
            var isNull = item switch
            {
                null => true,
                string s => string.IsNullOrEmpty(s),
                IEnumerable e => !e.Cast<object>().Any(),
                _ => false
            };

            return isNull && isRequired == true;
        }

        /// <summary>
        /// Keeps the start's date and sets its local time of day to 00:00.
        /// </summary>
        private static CreateTimeEntryDto setStartTimeToMidnight(CreateTimeEntryDto createTimeEntryDto)
            => createTimeEntryDto with { Start = createTimeEntryDto.Start.WithLocalTime(TimeSpan.Zero) };
    }
}
