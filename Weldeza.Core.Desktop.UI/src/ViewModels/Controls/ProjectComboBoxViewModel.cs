/*
 * Keeps a project and task selection for a combo box control, showing it as a label, a colour and
 * a visibility flag, and publishing each non-null selection through ProjectSelected. Selections
 * come from the embedded project drop-down, the two update methods and the clear command. All of
 * them pass through updateContent, so the visuals and the stored BehaviorSubject value stay in
 * step. While the view is activated, workspace ids pushed by UpdateFromProjectOrTaskId are
 * forwarded to the drop-down, and later changes to the selected project refresh its name and
 * colour.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Weldeza.Core.Desktop.UI.DropDowns.Project;
using static Weldeza.Core.Desktop.UI.Timer.TimeEntryUpdate;
using Weldeza.Core.Desktop.UI.ViewModels.Base;
using Weldeza.Core.Interactors;
using Weldeza.Shared;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Analytics;

namespace Weldeza.Core.Desktop.UI.ViewModels.Controls
{
    public class ProjectComboBoxViewModel
        : ReactiveObject, ILoadableViewModel<ProjectComboBoxViewModel.Input>, IActivatableViewModel
    {
        private readonly IInteractorFactory interactorFactory;
        private readonly ISchedulerProvider schedulerProvider;

        [Reactive]
        public string Label { get; private set; }

        [Reactive]
        public string Color { get; private set; }
        [Reactive]
        public bool IsVisible { get; private set; }

        public IObservable<ProjectUpdate> ProjectSelected { get; }

        public ProjectDropDownViewModel ProjectDropdownViewModel { get; private set; }

        public ReactiveCommand<Unit, Unit> ClearSelectionCommand { get; }

        public ViewModelActivator Activator { get; } = new ViewModelActivator();

        /// <summary>
        /// Starts at null, which ProjectSelected filters out, so subscribers see nothing until a
        /// first selection. Its Value also supplies the id that the project observer reads in
        /// onActivated.
        /// </summary>
        private readonly BehaviorSubject<ProjectUpdate> projectSelected = new BehaviorSubject<ProjectUpdate>(null);
        /// <summary>
        /// A buffer of one keeps the latest workspace id pushed before activation, so the
        /// subscription made in onActivated still receives it.
        /// </summary>
        private readonly ReplaySubject<long?> currentWorkspaceId = new ReplaySubject<long?>(1);

        public ProjectComboBoxViewModel(
            IRootViewModel rootViewModel,
            IInteractorFactory interactorFactory,
            ISchedulerProvider schedulerProvider,
            ProjectComboBoxViewModel.Input input)
        {
            this.interactorFactory = interactorFactory;
            this.schedulerProvider = schedulerProvider;

            ProjectDropdownViewModel =
                rootViewModel.Load<ProjectDropDownViewModel, ProjectDropDownViewModel.Input>(
                    new ProjectDropDownViewModel.Input(input.EntityCreationOrigin, input.ShowNoProjectItemIn));

            ProjectSelected = projectSelected
                .WhereNotNull()
                .AsObservable();

            this.WhenActivated(onActivated);
            // Clearing builds an update whose fields are all null rather than a null update.
            // ProjectSelected therefore still emits it, and the label becomes empty and hidden.
            ClearSelectionCommand = ReactiveCommand.Create(() => UpdateFromProjectAndTask(null, null));
        }

        private void onActivated(CompositeDisposable disposable)
        {
            var defaultWorkspaceId = interactorFactory.Workspaces.ObserveDefaultWorkspaceId().Execute();

            // Each current id waits for the default workspace id to emit, so a current id pushed
            // earlier is not lost. A null current id falls back to the default.
            currentWorkspaceId
                .Select(currentId => defaultWorkspaceId.Take(1).Select(defaultId => currentId ?? defaultId))
                .Concat()
                .Subscribe(ProjectDropdownViewModel.SelectWorkspaceById)
                .DisposeWith(disposable);

            // A drop-down choice with no project maps to null. That empties the visuals but is
            // filtered out of ProjectSelected.
            ProjectDropdownViewModel.SelectedProject
                .Select(u => u.ProjectAndTask.ValueOr((ProjectUpdate)null))
                .Subscribe(updateContent)
                .DisposeWith(disposable);

            // The id is read through a delegate, so the observer follows whichever project is
            // currently stored. Each emitted project refreshes the name and colour but keeps the
            // task name from the stored update.
            interactorFactory.Projects.ObserveProject(() => projectSelected.Value?.Id)
                .Execute()
                .WhereNotNull()
                .ObserveOn(schedulerProvider.MainScheduler)
                .Subscribe(project => updateVisuals(project.Name, project.Color, projectSelected.Value?.Task?.Name))
                .DisposeWith(disposable);
        }

        public async System.Threading.Tasks.Task UpdateFromProjectOrTaskId(long? projectId, long? taskId, long? workspaceId = null)
        {
            var project = projectId == null
                ? null
                : await interactorFactory.Projects.GetById(projectId.Value).Execute();

            var task = taskId == null
                ? null
                : await interactorFactory.Tasks.GetById(taskId.Value).Execute();

            // The loaded project's workspace takes precedence over the argument. If both are null,
            // the default workspace is used once the view is activated.
            currentWorkspaceId.OnNext(project?.WorkspaceId ?? workspaceId);

            UpdateFromProjectAndTask(project, task);
        }

        public void UpdateFromProjectAndTask(Project project, Weldeza.Shared.Models.Task task)
        {
            var projectUpdate = new ProjectUpdate(
                    project?.Id,
                    project?.Name,
                    project?.Color,
                    project?.Client?.Name,
                    project?.IsBillable,
                    new TaskUpdate(
                        task?.Id,
                        task?.Name),
                    project?.WorkspaceId);

            updateContent(projectUpdate);
        }

        private void updateContent(ProjectUpdate projectUpdate)
        {
            updateVisuals(projectUpdate?.Name, projectUpdate?.Color, projectUpdate?.Task?.Name);
            projectSelected.OnNext(projectUpdate);
        }

        private void updateVisuals(string projectName, string projectColor, string taskName)
        {
            string projectLabel = projectName ?? "";

            // For example, name "Web" with task "Design" gives "Web - Design". No project name
            // with task "Design" gives " - Design", and IsVisible stays false.
            if (taskName != null)
                projectLabel += $" - {taskName}";

            Label = projectLabel;
            IsVisible = !string.IsNullOrEmpty(projectName);

            // A null colour, as when clearing, leaves the previous colour in place.
            if (projectColor != null)
                Color = projectColor;
        }

        public record Input(
            EntityCreationOrigin EntityCreationOrigin,
            ProjectDropDownViewModel.ShowNoProjectItemIn ShowNoProjectItemIn = ProjectDropDownViewModel.ShowNoProjectItemIn.AllWorkspaces);
    }
}
