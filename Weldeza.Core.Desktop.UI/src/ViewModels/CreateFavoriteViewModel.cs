/*
 * Backs a dialog that builds and submits a new favorite from a description, billable and public
 * flags, a project or task, and tags. The constructor wires the commands and the validation rule,
 * and the activation handler connects the streams. Three sources update one current workspace id:
 * the default workspace, the project dropdown's workspace and the selected project's workspace.
 * That id drives the public-favorite permission and the tag dropdown's workspace. Creating checks
 * the feature permission, sends a DTO to the interactor, and pushes any failure into a stream that
 * feeds validation and a focus request; later edits clear it.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Collections.Immutable;
using System.Reactive.Disposables;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using ReactiveUI;
using Weldeza.Core.Desktop.UI.Extensions;
using static Weldeza.Core.Desktop.UI.Timer.TimeEntryUpdate;
using Weldeza.Core.Desktop.UI.ViewModels.Base;
using Weldeza.Core.Desktop.UI.ViewModels.Controls;
using Weldeza.Core.Interactors;
using Weldeza.Shared;
using ReactiveUI.Fody.Helpers;
using ReactiveUI.Validation.Contexts;
using ReactiveUI.Validation.Extensions;
using ReactiveUI.Validation.Helpers;
using ReactiveUI.Validation.Abstractions;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Analytics;
using Weldeza.Shared.Models.DTO;
using Weldeza.Core.Desktop.UI.DropDowns.Project;

namespace Weldeza.Core.Desktop.UI.ViewModels
{
    public class CreateFavoriteViewModel : ReactiveObject, IActivatableViewModel, IValidatableViewModel
    {
        private readonly Subject<Unit> focusOnDescription = new Subject<Unit>();
        /// <summary>
        /// Starts false, so a public request is dropped until a permission check for the current
        /// workspace reports true.
        /// </summary>
        private readonly BehaviorSubject<bool> canCreatePublicFavorites = new BehaviorSubject<bool>(false);
        private readonly IInteractorFactory interactorFactory;
        
        /// <summary>
        /// These three are read when the favorite is created. The project and task ids are written
        /// by onProjectUpdate, and the tag ids are replaced whenever the tag combo's tags change.
        /// </summary>
        private long? projectId;
        private long? taskId;
        private long[] tagsIds = Array.Empty<long>();

        private readonly Subject<Unit> closeDialog = new Subject<Unit>();
        /// <summary>
        /// Has no initial value, so the create command's availability only follows what
        /// hasNeededData emits once activation has subscribed it.
        /// </summary>
        private readonly Subject<bool> canCreateFavorite = new Subject<bool>();
        /// <summary>
        /// Holds the latest workspace id from whichever source emitted last. Creation and both
        /// permission checks read it.
        /// </summary>
        private readonly BehaviorSubject<long> currentWorkspaceId = new BehaviorSubject<long>(1L);
        /// <summary>
        /// A null value means there is no failure. The validation rule passes only while the latest
        /// value is null.
        /// </summary>
        private readonly Subject<CreateFavoriteFailure?> favoriteCreationFailed = new Subject<CreateFavoriteFailure?>();

        public IObservable<Unit> CloseDialog { get; }

        public RelayCommand CancelDialog { get; }

        public ReactiveCommand<Unit, long?> CreateFavorite { get; }

        public ProjectComboBoxViewModel ProjectComboBoxViewModel { get; private set; }
        
        public TagComboBoxViewModel TagComboBoxViewModel { get; private set; }

        [Reactive] public string Description { get; set; }

        [Reactive] public bool IsBillable { get; set; }

        [Reactive] public bool IsPublic { get; set; }

        public ReactiveUI.Validation.Helpers.ValidationHelper FavoriteValidation { get; private set; }
        
        public IObservable<Unit> FocusOnDescription { get; }

        public IObservable<bool> CanCreatePublicFavorites { get; private set; }
        
        public ViewModelActivator Activator { get; } = new ViewModelActivator();

        public ValidationContext ValidationContext { get; } = new ValidationContext();

        public CreateFavoriteViewModel(IRootViewModel rootViewModel, IInteractorFactory interactorFactory)
        {
            this.interactorFactory = interactorFactory;

            FocusOnDescription = focusOnDescription.AsObservable();

            CancelDialog = new RelayCommand(() => closeDialog.OnNext(Unit.Default));
            CloseDialog = closeDialog.AsObservable().Share();

            ProjectComboBoxViewModel = rootViewModel.Load<ProjectComboBoxViewModel,
                ProjectComboBoxViewModel.Input>(new ProjectComboBoxViewModel.Input(EntityCreationOrigin.FavoriteView, ProjectDropDownViewModel.ShowNoProjectItemIn.AllWorkspaces));
            TagComboBoxViewModel = rootViewModel.Load<TagComboBoxViewModel, TagComboBoxViewModel.Input>(
                new TagComboBoxViewModel.Input(EntityCreationOrigin.FavoriteView)
                );

            // The command's availability comes from canCreateFavorite, which combines description
            // and project selection.
            CreateFavorite = ReactiveCommand.CreateFromTask(createFavorite, canCreateFavorite);

            // The rule is valid when the last pushed failure is null. Otherwise getFailureMessage
            // supplies the text shown.
            FavoriteValidation = this.ValidationRule(
                favoriteCreationFailed, 
                failure => failure.HasValue == false, 
                getFailureMessage);
            
            CanCreatePublicFavorites = canCreatePublicFavorites.AsObservable();

            this.WhenActivated(onActivated);
        }

        private async Task onActivated(CompositeDisposable disposable)
        {
            interactorFactory.Workspaces
                .ObserveDefaultWorkspaceId()
                .Execute()
                .Subscribe(currentWorkspaceId)
                .DisposeWith(disposable);

            // Null workspaces are filtered out and repeated ids are skipped, so only real
            // workspace changes overwrite the current id.
            this.WhenAnyValue(vm => vm.ProjectComboBoxViewModel.ProjectDropdownViewModel.SelectedWorkspace)
                .Select(workspace => workspace?.Id)
                .WhereHasValue()
                .DistinctUntilChanged()
                .Subscribe(currentWorkspaceId)
                .DisposeWith(disposable);

            // Seeds the project combo with the stored project and task ids before the
            // selection-driven subscriptions below are created. On first activation both ids are
            // null.
            await ProjectComboBoxViewModel.UpdateFromProjectOrTaskId(
                projectId,
                taskId,
                null);

            // StartWith gives each subscriber an initial NoProject value. This lets the
            // CombineLatest chains below emit before the user picks anything.
            var projectChanged = ProjectComboBoxViewModel.ProjectSelected
                .StartWith(ProjectUpdate.NoProject);

            projectChanged.Subscribe(onProjectUpdate)
                .DisposeWith(disposable);

            // Looks up the chosen project by local id and moves the current workspace to that
            // project's workspace.
            projectChanged
                .Select(update => update.Id)
                .WhereHasValue()
                .DistinctUntilChanged()
                .SelectMany(getProject)
                .Select(project => project.WorkspaceId)
                .Subscribe(currentWorkspaceId)
                .DisposeWith(disposable);

            // Each distinct workspace id triggers a SetFavoritesAsPublic permission query, and the
            // answers flow into canCreatePublicFavorites.
            currentWorkspaceId
                .DistinctUntilChanged()
                .Switch(canCreatePublicFavoritesForWorkspace)
                .Subscribe(canCreatePublicFavorites)
                .DisposeWith(disposable);

            var descriptionObservable = this.WhenAnyValue(vm => vm.Description);

            // Recomputes whether creation is allowed each time the description or project
            // selection changes.
            descriptionObservable.CombineLatest(projectChanged, hasNeededData)
                .Subscribe(canCreateFavorite)
                .DisposeWith(disposable);

            var tagsObservable = this.WhenAnyValue(vm => vm.TagComboBoxViewModel.Tags);

            tagsObservable.Select(tags => tags.Keys.ToArray())
                .Subscribe(ids => tagsIds = ids)
                .DisposeWith(disposable);

            // Keeps the tag dropdown scoped to the same workspace as the favorite.
            currentWorkspaceId.DistinctUntilChanged()
                              .Subscribe(updateTagsWorkspaceId)
                              .DisposeWith(disposable);

            FavoriteValidation.DisposeWith(disposable);

            var isBillableObservable = this.WhenAnyValue(vm => vm.IsBillable);
            var isPublicObservable = this.WhenAnyValue(vm => vm.IsPublic);

            // Any edit to description, flags, tags or project emits null, clearing a previously
            // shown failure. It also emits null once at activation.
            descriptionObservable.CombineLatest(
                isBillableObservable,
                isPublicObservable,
                tagsObservable,
                projectChanged)
                .SelectValue(default(CreateFavoriteFailure?))
                .Subscribe(favoriteCreationFailed)
                .DisposeWith(disposable);

            // Only real failures pass the filter, so the view is asked to focus the description
            // field after a failed attempt.
            favoriteCreationFailed.WhereNotNull().SelectUnit().Subscribe(focusOnDescription).DisposeWith(disposable);
        }

        private void onProjectUpdate(ProjectUpdate projectUpdate)
        {
            projectId = projectUpdate.Id;
            // A project update without a task leaves taskId null.
            taskId = projectUpdate.Task?.Id;
        }
        
        /// <summary>
        /// Example: description "   " with NoProject gives false. Empty description with a project
        /// that has an id gives true.
        /// </summary>
        private bool hasNeededData(string description, ProjectUpdate projectUpdate)
            => !string.IsNullOrWhiteSpace(description) || projectUpdate.Id.HasValue;

        private async Task<long?> createFavorite()
        {
            // The Favorites permission is checked against whatever workspace is current when the
            // command runs, not when the dialog opened.
            var areFavoritesAvailable = await interactorFactory.Workspaces
                .IsFeaturePermissionAvailable(currentWorkspaceId.Value, Feature.Favorites)
                .Execute();

            if (!areFavoritesAvailable)
            {
                // Returning null makes the command's result null, and the failure surfaces through
                // the validation rule instead.
                favoriteCreationFailed.OnNext(CreateFavoriteFailure.FeatureNotAvailableOnFreePlan);
                return null;
            }

            var favoriteDto = new CreateFavoriteDto(
                Description,
                IsBillable,
                IsPublic && canCreatePublicFavorites.Value, 
                currentWorkspaceId.Value,
                projectId,
                taskId,
                tagsIds,
                FavoriteCreationOrigin.AddFavoriteView);

            var result = await interactorFactory.Favorites.Create(favoriteDto).Execute();
            // The success branch yields the new favorite's id. The error branch pushes the error
            // into the failure stream, which updates validation and requests focus, and then
            // yields null.
            return result.Select(
                favorite => (long?)favorite.Id,
                error =>
                {
                    favoriteCreationFailed.OnNext(error);
                    return null;
                });
        }

        /// <summary>
        /// Project ids coming from the combo are resolved as local ids.
        /// </summary>
        private Task<Project> getProject(long id) =>
            interactorFactory.Projects.GetById(id, EntityIdType.Local).Execute();
        
        private void updateTagsWorkspaceId(long workspaceId) => TagComboBoxViewModel.TagsDropdownViewModel.WorkspaceId.Accept(workspaceId);

        private IObservable<bool> canCreatePublicFavoritesForWorkspace(long id)
            => interactorFactory.Workspaces
                .IsFeaturePermissionAvailable(id, Feature.SetFavoritesAsPublic)
                .Execute()
                .ToObservable();

        /// <summary>
        /// Maps each failure to a resource string, with 10 formatted into both limit messages. Null
        /// or any unlisted value yields an empty string.
        /// </summary>
        private string getFailureMessage(CreateFavoriteFailure? failure)
        {
            return failure switch
            {
                CreateFavoriteFailure.PublicFavoriteWithPrivateProject => Shared.Resources.FavoritePublicRequiresPublicProject,
                CreateFavoriteFailure.FavoriteAlreadyExists => Shared.Resources.FavoriteAlreadyExists,
                CreateFavoriteFailure.ExceededMaxNumberOfAllowedPersonalFavorites => string.Format(
                    Shared.Resources.FavoritePersonalExceedMaximumAmount, 10),
                CreateFavoriteFailure.ExceededMaxNumberOfAllowedFavorites => string.Format(Shared.Resources
                    .FavoritePublicExceedMaximumAmount, 10),
                CreateFavoriteFailure.FeatureNotAvailableOnFreePlan => Shared.Resources.FavoriteRequiresPaidWorkspace,
                _ => ""
            };
        }
    }
}
