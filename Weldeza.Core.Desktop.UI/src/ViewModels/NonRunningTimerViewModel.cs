using System;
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
using Weldeza.Core.Desktop.UI.DropDowns.Project;
using Weldeza.Core.Desktop.UI.DropDowns.Tags;
using Weldeza.Core.Desktop.UI.DropDowns.TimeEntrySharing;
using Weldeza.Core.Desktop.UI.Timer;
using Weldeza.Core.Desktop.UI.ViewModels.Base;
using Weldeza.Core.Desktop.UI.ViewModels.DropDowns.Description;
using Weldeza.Core.Conversions;
using Weldeza.Core.Interactors;
using Weldeza.Core.Services;
using Weldeza.Core.Services.Onboarding;
using Weldeza.Shared;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Extensions.Reactive;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Analytics;
using Weldeza.Shared.Models.DTO;

namespace Weldeza.Core.Desktop.UI.ViewModels
{
    /// <summary>
    /// The timer while nothing runs: a draft of description, project, tags, sharing and billable
    /// that StartAsync turns into a running entry.
    /// </summary>
    public class NonRunningTimerViewModel : ReactiveObject, ILoadableViewModel<NonRunningTimerViewModel.Input>, IEditableTimeEntryViewModel
    {
        /// <summary>
        /// Passed on to the project and tag drop-downs.
        /// </summary>
        public record Input(EntityCreationOrigin EntityCreationOrigin);

        private readonly IInteractorFactory interactorFactory;
        private readonly ISchedulerProvider schedulerProvider;
        private readonly ITimeService timeService;
        private readonly IOnboardingService onboardingService;

        /// <summary>
        /// Null until a workspace is known. Readers skip null, and StartAsync falls back to the
        /// default workspace while it is still null.
        /// </summary>
        private readonly BehaviorSubject<long?> workspaceId = new BehaviorSubject<long?>(null);
        /// <summary>
        /// None means no project. applyUpdate also stores None for a project update without an id.
        /// </summary>
        private Option<TimeEntryUpdate.ProjectUpdate> projectAndTask = Option.None;

        public DescriptionDropDownViewModel DescriptionDropDown { get; }
        public ProjectDropDownViewModel ProjectDropDown { get; }
        public TagsDropDownViewModel TagsDropDown { get; }
        public TimeEntrySharingDropDownViewModel TimeEntrySharingDropDown { get; }

        public BehaviorRelay<string> Description { get; } = new BehaviorRelay<string>("");
        public Relay<string> DescriptionUserInput { get; } = new Relay<string>();

        [Reactive] public string ProjectName { get; private set; }
        [Reactive] public string ProjectColor { get; private set; }
        [Reactive] public string TaskName { get; private set; }
        [Reactive] public string ClientName { get; private set; }
        [Reactive] public ImmutableDictionary<long, string> Tags { get; private set; } = ImmutableDictionary<long, string>.Empty;
        [Reactive] public ImmutableHashSet<long> InviteesServerIds { get; private set; } = ImmutableHashSet<long>.Empty;
        [Reactive] public bool IsBillableEnabled { get; private set; }
        [Reactive] public bool IsBillable { get; set; }
        [Reactive] public string BillableTooltip { get; set; }
        [Reactive] public string Duration { get; set; }
        [Reactive] public int InviteesCount { get; private set; }
        [Reactive] public bool IsRequiredDescriptionMissing { get; private set; }
        [Reactive] public bool IsRequiredProjectOrTaskMissing { get; private set; }
        [Reactive] public bool IsRequiredTagMissing { get; private set; }
        [Reactive] public bool DisableStartStopButtonExecution { get; private set; }
        [Reactive] public string RequiredFieldsMissingTooltip { get; private set; }

        public ISubject<TimeEntryUpdate> TimeEntryEditedByUser { get; } = new Subject<TimeEntryUpdate>();
        public bool IsTimeEntryGroup => false;
        public BehaviorRelay<bool> IsDescriptionFocused { get; } = new BehaviorRelay<bool>(false);
        public BehaviorRelay<bool> IsDurationFocused { get; } = new BehaviorRelay<bool>(false);

        public NonRunningTimerViewModel(
            IRootViewModel rootViewModel,
            IInteractorFactory interactorFactory,
            ISchedulerProvider schedulerProvider,
            ITimeService timeService,
            IPomodoroTimerService pomodoroTimerService,
            IOnboardingService onboardingService,
            Input input)
        {
            Ensure.Argument.IsNotNull(rootViewModel, nameof(rootViewModel));
            Ensure.Argument.IsNotNull(interactorFactory, nameof(interactorFactory));

            this.interactorFactory = interactorFactory;
            this.schedulerProvider = schedulerProvider;
            this.timeService = timeService;
            this.onboardingService = onboardingService;

            DescriptionDropDown = rootViewModel.Load<DescriptionDropDownViewModel>();
            ProjectDropDown = rootViewModel.Load<ProjectDropDownViewModel, ProjectDropDownViewModel.Input>(
                new ProjectDropDownViewModel.Input(input.EntityCreationOrigin));
            // The predicate reads Tags each time it is called, so the drop-down always checks
            // against the current draft.
            TagsDropDown = rootViewModel.Load<TagsDropDownViewModel, TagsDropDownViewModel.Input>(
                new TagsDropDownViewModel.Input(tag => Tags.ContainsKey(tag.Id), input.EntityCreationOrigin));
            // The sharing drop-down is signalled on every change of the invitee set.
            TimeEntrySharingDropDown = rootViewModel.Load<TimeEntrySharingDropDownViewModel, TimeEntrySharingDropDownViewModel.Input>(
                new TimeEntrySharingDropDownViewModel.Input(
                    user => InviteesServerIds.Contains(user.ServerId),
                    this.WhenAnyValue(vm => vm.InviteesServerIds).SelectUnit()));
        }

        /// <summary>
        /// Wires the draft to the drop-downs and the workspace while the non-running timer is
        /// shown; disposing the result unwires it.
        /// </summary>
        public IDisposable InitializeSubscriptions()
        {
            var disposable = new CompositeDisposable();

            // The default workspace applies only while no project is chosen. Once a project is
            // set, later default-workspace changes no longer move the draft.
            interactorFactory.Workspaces.ObserveDefaultWorkspaceId().Execute()
                .Where(_ => projectAndTask.Select(p => p.Id).ValueOr(null as long?) == null)
                .Subscribe(id => workspaceId.OnNext(id))
                .DisposeWith(disposable);

            // Typing updates both the draft and the description drop-down. A description set by
            // applyUpdate changes only the draft.
            DescriptionUserInput
                .Subscribe(description =>
                {
                    Description.Accept(description);
                    DescriptionDropDown.Description.Accept(description);
                })
                .DisposeWith(disposable);

            // Take(1): onboarding hears only the first non-blank description of each subscription.
            DescriptionUserInput
                .Where(description => !string.IsNullOrWhiteSpace(description))
                .Take(1)
                .Subscribe(_ => onboardingService.BasicOnboarding.ReportDescriptionEntered())
                .DisposeWith(disposable);

            // Every drop-down choice goes through TimeEntryEditedByUser, so these choices and
            // updates pushed from outside are applied by the same applyUpdate.
            DescriptionDropDown.ItemSelected.Select(item => item.ToTimerViewTimeEntryUpdate())
                .Merge(ProjectDropDown.SelectedProject)
                .Merge(TagsDropDown.TagSelection.Select(tag => tag.ToTimerViewTimeEntryUpdate()))
                .Merge(TimeEntrySharingDropDown.InviteeSelectionChanged)
                .Subscribe(TimeEntryEditedByUser.OnNext)
                .DisposeWith(disposable);

            // applyUpdate sets properties bound to the view, so it runs on the main scheduler.
            TimeEntryEditedByUser
                .ObserveOn(schedulerProvider.MainScheduler)
                .Subscribe(applyUpdate)
                .DisposeWith(disposable);

            ProjectDropDown.SelectedProject
                .Subscribe(_ => onboardingService.BasicOnboarding.ReportProjectSelected())
                .DisposeWith(disposable);

            TagsDropDown.ClosedAfterMadeChanges
                .Subscribe(_ => onboardingService.BasicOnboarding.ReportTagsDropdownClosed())
                .DisposeWith(disposable);

            this.WhenAnyValue(vm => vm.InviteesServerIds)
                .Subscribe(invitees => InviteesCount = invitees.Count)
                .DisposeWith(disposable);

            // DistinctUntilChanged keeps a repeated workspace id from resetting the drop-downs or
            // re-running the checks below.
            var currentWorkspaceId = workspaceId.WhereNotNull().Select(id => id.Value).DistinctUntilChanged();

            currentWorkspaceId
                .ObserveOn(schedulerProvider.MainScheduler)
                .Subscribe(id =>
                {
                    TagsDropDown.WorkspaceId.Accept(id);
                    TimeEntrySharingDropDown.WorkspaceId.Accept(id);
                    ProjectDropDown.SelectWorkspaceById(id);
                })
                .DisposeWith(disposable);

            // Switch drops the answer for a workspace that was left before its check finished, so
            // a late answer cannot set billable state for the wrong workspace.
            currentWorkspaceId
                .Select(id => interactorFactory.Workspaces.IsFeaturePermissionAvailable(id, Feature.Billable).Execute().ToObservable())
                .Switch()
                .ObserveOn(schedulerProvider.MainScheduler)
                .Subscribe(isAvailable =>
                {
                    IsBillableEnabled = isAvailable;
                    BillableTooltip = isAvailable ? Resources.Billable : Resources.BillableRatesNotOnYourPlan;
                    // A draft cannot stay billable in a workspace without the feature.
                    if (!isAvailable) IsBillable = false;
                })
                .DisposeWith(disposable);

            // The workspace's required fields are checked against the draft as it changes.
            currentWorkspaceId
                .Select(id => interactorFactory.Workspaces.GetById(id).Execute().ToObservable())
                .Switch()
                .CombineLatest(
                    Description,
                    this.WhenAnyValue(vm => vm.Tags),
                    this.WhenAnyValue(vm => vm.ProjectName, vm => vm.TaskName, (_, _) => projectAndTask),
                    (workspace, description, tags, project) => (workspace, description, tags, project))
                .ObserveOn(schedulerProvider.MainScheduler)
                .Subscribe(draft => updateRequiredFields(draft.workspace, draft.description, draft.tags, draft.project))
                .DisposeWith(disposable);

            return disposable;
        }

        /// <summary>
        /// Starts an entry from the draft and clears the draft. Returns null when no entry was
        /// started, e.g. when a required field is missing or the start was declined.
        /// </summary>
        public async Task<TimeEntry> StartAsync(TimeEntryStartOrigin startOrigin)
        {
            // While a required field is missing, nothing is created and the draft is kept.
            if (DisableStartStopButtonExecution)
                return null;

            // If no workspace has arrived yet, this waits for the first default workspace.
            var workspace = workspaceId.Value ?? await interactorFactory.Workspaces.ObserveDefaultWorkspaceId().Execute().Take(1);
            // For example, a typed duration of 15 minutes at 10:00 starts the entry at 9:45.
            var now = timeService.CurrentDateTime;
            // A duration typed before starting backdates the start.
            var start = Duration?.TryConvertToTimeSpan() is { } elapsed ? now - elapsed : now;

            // A null description is sent as "". The task id is only sent together with a project.
            var dto = CreateTimeEntryDto.From(
                workspace,
                Description.Value ?? "",
                start,
                IsBillable,
                projectAndTask.Select(p => p.Id).ValueOr(null as long?),
                projectAndTask.Select(p => p.Task?.Id).ValueOr(null as long?),
                Tags.Keys.ToArray(),
                InviteesServerIds.ToArray());

            var timeEntry = await interactorFactory.TimeEntries.Create(dto, startOrigin).Execute();
            // On a null result, return before clearDraft so the user keeps the draft.
            if (timeEntry == null)
                return null;

            await onboardingService.BasicOnboarding.ReportTimeEntryStarted();
            clearDraft();
            return timeEntry;
        }

        /// <summary>
        /// Each part of the update is optional, and a missing part leaves that field of the draft
        /// as it is.
        /// </summary>
        private void applyUpdate(TimeEntryUpdate update)
        {
            update.WorkspaceId.Match(id => workspaceId.OnNext(id), () => { });
            update.Description.Match(description => Description.Accept(description), () => { });
            // Billable is only accepted while the workspace allows it.
            update.IsBillable.Match(isBillable => IsBillable = isBillable && IsBillableEnabled, () => { });
            update.ProjectAndTask.Match(project =>
            {
                // The display fields are copied even for a project update without an id.
                projectAndTask = project.Id.HasValue ? project : Option.None;
                ProjectName = project.Name;
                ProjectColor = project.Color;
                ClientName = project.ClientName;
                TaskName = project.Task?.Name;
            }, () => { });
            // Tag updates toggle. For example, a draft {1} given tags 1 and 2 becomes {2}.
            update.Tags.Match(tags => Tags = tags.TagUpdates.Aggregate(Tags,
                (current, tag) => current.ContainsKey(tag.Id) ? current.Remove(tag.Id) : current.Add(tag.Id, tag.Name)), () => { });
            update.Sharing.Match(sharing => InviteesServerIds = sharing.InviteesServerIds, () => { });
        }

        /// <summary>
        /// A null workspace counts as requiring nothing. The task requirement only applies once a
        /// project is set.
        /// </summary>
        private void updateRequiredFields(Workspace workspace, string description, ImmutableDictionary<long, string> tags, Option<TimeEntryUpdate.ProjectUpdate> project)
        {
            var projectId = project.Select(p => p.Id).ValueOr(null as long?);
            IsRequiredDescriptionMissing = workspace?.IsDescriptionRequired == true && string.IsNullOrWhiteSpace(description);
            IsRequiredProjectOrTaskMissing = (workspace?.IsProjectRequired == true && projectId == null)
                || (workspace?.IsTaskRequired == true && projectId != null && project.Select(p => p.Task?.Id).ValueOr(null as long?) == null);
            IsRequiredTagMissing = workspace?.IsTagRequired == true && tags.IsEmpty;

            DisableStartStopButtonExecution = IsRequiredDescriptionMissing || IsRequiredProjectOrTaskMissing || IsRequiredTagMissing;
            RequiredFieldsMissingTooltip = DisableStartStopButtonExecution ? Resources.FillOutRequiredFieldsToStopTheTimer : null;
        }

        private void clearDraft()
        {
            // The workspace is left as it is, so the next draft starts in the same workspace.
            applyUpdate(new TimeEntryUpdate(
                Description: "",
                IsBillable: false,
                ProjectAndTask: TimeEntryUpdate.ProjectUpdate.NoProject,
                Sharing: new TimeEntryUpdate.InviteesUpdate(ImmutableHashSet<long>.Empty)));
            DescriptionDropDown.Description.Accept("");
            // Tags are set directly, because a tag update would toggle them rather than clear
            // them.
            Tags = ImmutableDictionary<long, string>.Empty;
            Duration = null;
        }
    }
}
