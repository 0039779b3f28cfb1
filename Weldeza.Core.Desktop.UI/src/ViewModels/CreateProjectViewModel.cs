using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using ReactiveUI.Validation.Abstractions;
using ReactiveUI.Validation.Contexts;
using ReactiveUI.Validation.Extensions;
using ReactiveUI.Validation.Helpers;
using Weldeza.Core.Analytics;
using Weldeza.Core.Analytics.Events;
using Weldeza.Core.Desktop.UI.DropDowns.Clients;
using Weldeza.Core.Desktop.UI.Navigation.DialogInteraction;
using Weldeza.Core.Desktop.UI.Timer;
using Weldeza.Core.Interactors;
using Weldeza.Shared;
using Weldeza.Shared.Analytics;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Analytics;
using Weldeza.Shared.Models.DTO;

namespace Weldeza.Core.Desktop.UI.ViewModels
{
    /// <summary>
    /// Dialog that creates a project, or edits one when the input names a project. Its output is
    /// an update selecting the saved project, or null when nothing was saved.
    /// </summary>
    public class CreateProjectViewModel : ReactiveObject, IActivatableViewModel, IValidatableViewModel, IOutputViewModel<TimeEntryUpdate>
    {
        /// <summary>
        /// A null ProjectId means create; Name is used only as the starting name of a new project.
        /// </summary>
        public record Input(
            long WorkspaceId,
            long? ProjectId,
            string Name,
            IReadOnlyList<Workspace> AvailableWorkspaces,
            EntityCreationOrigin EntityCreationOrigin,
            EntityCreationAction EntityCreationAction)
        {
            public static Input Create(
                long workspaceId,
                string name,
                IReadOnlyList<Workspace> availableWorkspaces,
                EntityCreationOrigin entityCreationOrigin,
                EntityCreationAction action = default)
                => new Input(workspaceId, null, name, availableWorkspaces, entityCreationOrigin, action);

            /// <summary>
            /// The name starts empty and is filled in by loadProject, so Save stays disabled by the
            /// blank-name rule until the project has loaded.
            /// </summary>
            public static Input Edit(
                long workspaceId,
                long projectId,
                IReadOnlyList<Workspace> availableWorkspaces,
                EntityCreationOrigin entityCreationOrigin)
                => new Input(workspaceId, projectId, "", availableWorkspaces, entityCreationOrigin, default);
        }

        /// <summary>
        /// Colours offered for a project; a new project starts with the first.
        /// </summary>
        public static IReadOnlyList<string> Colors { get; } = new[]
        {
            "#0B83D9", "#9E5BD9", "#D94182", "#E36A00", "#BF7000", "#2DA608", "#06A893",
            "#C9806B", "#465BB3", "#990099", "#C7AF14", "#566614", "#D92B2B", "#525266"
        };

        private readonly IInteractorFactory interactorFactory;
        private readonly IAnalyticsService analyticsService;
        private readonly Input input;
        private readonly Subject<Unit> focusOnName = new Subject<Unit>();
        private readonly Subject<Unit> closeDialog = new Subject<Unit>();
        /// <summary>
        /// Starts with null so the name validation, which combines it with Name, produces a state
        /// before any save has failed.
        /// </summary>
        private readonly BehaviorSubject<ProjectSaveFailure?> saveFailure = new BehaviorSubject<ProjectSaveFailure?>(null);
        /// <summary>
        /// Set only from the clients drop-down; null saves the project without a client.
        /// </summary>
        private long? clientId;

        public ViewModelActivator Activator { get; } = new ViewModelActivator();
        public ValidationContext ValidationContext { get; } = new ValidationContext();

        public TimeEntryUpdate Output { get; set; }

        public bool IsEdit => input.ProjectId.HasValue;
        public IReadOnlyList<Workspace> Workspaces => input.AvailableWorkspaces;
        public ClientsDropDownViewModel ClientsDropDown { get; }

        [Reactive] public long SelectedWorkspaceId { get; set; }
        [Reactive] public string Name { get; set; }
        [Reactive] public string ClientName { get; set; }
        [Reactive] public string Color { get; set; } = Colors[0];
        [Reactive] public bool IsPrivate { get; set; }

        public ValidationHelper ProjectNameValidation { get; }
        public ReactiveCommand<Unit, Unit> Save { get; }
        public RelayCommand CancelDialog { get; }
        public IObservable<Unit> FocusOnName { get; }
        public IObservable<Unit> CloseDialog { get; }

        public CreateProjectViewModel(
            ISchedulerProvider schedulerProvider,
            IInteractorFactory interactorFactory,
            IAnalyticsService analyticsService,
            Input input)
        {
            this.interactorFactory = interactorFactory;
            this.analyticsService = analyticsService;
            this.input = input;

            SelectedWorkspaceId = input.WorkspaceId;
            // Keeps Name non-null from the start, so the validation and the Trim in save receive a
            // string.
            Name = input.Name ?? "";
            // Focus requests can be raised after an await in save; they reach the view on the main
            // scheduler.
            FocusOnName = focusOnName.ObserveOn(schedulerProvider.MainScheduler);
            CloseDialog = closeDialog.AsObservable();
            CancelDialog = new RelayCommand(() => closeDialog.OnNext(Unit.Default));

            ClientsDropDown = new ClientsDropDownViewModel(interactorFactory, analyticsService, schedulerProvider);

            // A blank name is refused, and so is the name of a project that already exists until
            // the name is changed.
            ProjectNameValidation = this.ValidationRule(
                this.WhenAnyValue(vm => vm.Name).CombineLatest(saveFailure, (name, failure) => (name, failure)),
                state => !string.IsNullOrWhiteSpace(state.name) && state.failure == null,
                state => string.IsNullOrWhiteSpace(state.name) ? Resources.ProjectNameIsRequired : Resources.ProjectAlreadyExists);

            // Save can run only while the name validation reports valid, including after a failed
            // save until the name or workspace changes.
            Save = ReactiveCommand.CreateFromTask(save, ProjectNameValidation.ValidationChanged.Select(state => state.IsValid));

            this.WhenActivated(onActivated);
        }

        private void onActivated(CompositeDisposable disposable)
        {
            // The client list follows the selected workspace.
            this.WhenAnyValue(vm => vm.SelectedWorkspaceId)
                .Subscribe(id => ClientsDropDown.WorkspaceId.Accept(id))
                .DisposeWith(disposable);

            // The first value is skipped, so the drop-down gets no search term until ClientName
            // changes, either by typing or from loadProject.
            this.WhenAnyValue(vm => vm.ClientName)
                .Skip(1)
                .Subscribe(name =>
                {
                    ClientsDropDown.SearchTerm.Accept(name ?? "");
                    ClientsDropDown.SearchTermUserInputRelay.Accept(name ?? "");
                })
                .DisposeWith(disposable);

            // A cleared selection resets clientId to null.
            ClientsDropDown.ClientSelected
                .Subscribe(client => clientId = client?.Id)
                .DisposeWith(disposable);

            // Changing the name or workspace clears a duplicate-name failure.
            this.WhenAnyValue(vm => vm.Name, vm => vm.SelectedWorkspaceId)
                .Skip(1)
                .Subscribe(_ => saveFailure.OnNext(null))
                .DisposeWith(disposable);

            // Loading is not awaited; the fields fill in when the project arrives, and a project
            // that is not found leaves them as they are.
            if (input.ProjectId is { } projectId)
                _ = loadProject(projectId);

            analyticsService.Track(new ScreenVisitedEvent(AppScreen.CreateProject));
            focusOnName.OnNext(Unit.Default);
        }

        private async Task loadProject(long projectId)
        {
            var project = await interactorFactory.Projects.GetById(projectId).Execute();
            if (project == null) return;

            Name = project.Name;
            Color = project.Color;
            IsPrivate = project.IsPrivate;
            // Set before the client, so the clients drop-down already has the project's workspace
            // when the client is selected.
            SelectedWorkspaceId = project.WorkspaceId;
            if (project.Client != null)
            {
                ClientsDropDown.SelectClient(project.Client);
                ClientName = project.Client.Name;
            }
        }

        private async Task save()
        {
            // Validation has refused blank names, so the trimmed name is never empty.
            var name = Name.Trim();
            // Only create sends the selected workspace and the creation origin and action; an
            // update sends id, name, privacy, colour and client.
            var result = IsEdit
                ? await interactorFactory.Projects.Update(new UpdateProjectDto(input.ProjectId.Value, name, IsPrivate, Color, clientId)).Execute()
                : await interactorFactory.Projects.Create(new CreateProjectDto
                {
                    Name = name,
                    WorkspaceId = SelectedWorkspaceId,
                    ClientId = clientId,
                    Color = Color,
                    IsPrivate = IsPrivate,
                    EntityCreationOrigin = input.EntityCreationOrigin,
                    EntityCreationAction = input.EntityCreationAction
                }).Execute();

            // A null result counts as a failure too, and an unknown error is reported as
            // AlreadyExists.
            if (result == null || !result.IsSuccess)
            {
                analyticsService.Track(new CreateProjectFailedEvent(Workspaces?.Count ?? 0, input.EntityCreationOrigin, input.EntityCreationAction));
                // Makes the name validation fail with the duplicate-name message, which disables
                // Save until Name or the workspace changes.
                saveFailure.OnNext(result?.Error ?? ProjectSaveFailure.AlreadyExists);
                focusOnName.OnNext(Unit.Default);
                return;
            }

            // Reached only on success, so the failure branch's null is never used.
            var project = result.Select(saved => saved, _ => null);
            // The output selects the saved project with no task; a project with unknown
            // billability gives a non-billable entry.
            Output = new TimeEntryUpdate(
                WorkspaceId: project.WorkspaceId,
                IsBillable: project.IsBillable ?? false,
                ProjectAndTask: new TimeEntryUpdate.ProjectUpdate(
                    project.Id,
                    project.Name,
                    project.Color,
                    project.Client?.Name,
                    project.IsBillable,
                    TimeEntryUpdate.TaskUpdate.NoTask,
                    project.WorkspaceId),
                ChangeElement: TimeEntryChangeElement.Project);
            // Output is set before closing, so whoever handles the close sees it; after a failure
            // the dialog stays open and Output is not set here.
            closeDialog.OnNext(Unit.Default);
        }
    }
}
