/*
 * Connects a project drop-down view to its view model. A popup opens and closes with
 * IsDropDownOpen, and its search box is bound to SearchedName and forwards navigation keys. The
 * result list has scrolling and loading indicators. A flyout lets the user pick a workspace, and
 * buttons create a project or open project management. All subscriptions are set up through
 * WhenAnyViewModel inside the activation scope, and the create and archive dialogs are attached to
 * this view.
 */
using System.Reactive;
using System.Reactive.Disposables;
using System.Windows.Input;
using System.Windows.Media;
using Weldeza.Core.Desktop.UI;
using Weldeza.Core.Desktop.UI.DropDowns.Project;
using Weldeza.Shared.Extensions;
using ReactiveUI;
using Weldeza.WPF.Extensions;
using static System.Windows.Input.KeyEventArgs;
using static Weldeza.Core.Desktop.UI.DropDowns.DropDownKeyboardOperation;
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Controls;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Analytics;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace Weldeza.WPF.Controls
{
    public partial class ProjectDropDown : ReactiveUserControl<ProjectDropDownViewModel>
    {
        public ProjectDropDown()
        {
            InitializeComponent();

            // Subscriptions live only while the control is active and are disposed on
            // deactivation.
            this.WhenActivated(setupSubscriptionsOnControlActivated);
        }

        private void setupSubscriptionsOnControlActivated(CompositeDisposable disposable)
        {
            this.WhenAnyViewModel(setupViewModelSubscriptions).DisposeWith(disposable);
        }

        /// <summary>
        /// Search, workspace choice, the project list with its keyboard navigation, and creating a
        /// project from the searched name.
        /// </summary>
        private void setupViewModelSubscriptions(ProjectDropDownViewModel viewModel, CompositeDisposable disposable)
        {
            // Setting DataContext on the popup gives bindings in its XAML the view model as their
            // source.
            popup.DataContext = viewModel;
            viewModel.IsDropDownOpen
                .ObserveOnMainThread()
                .Subscribe(isOpen =>
                {
                    popup.IsOpen = isOpen;
                    // Focus moves to the search box only on opening, so the user can type a search
                    // right away.
                    if (isOpen)
                        searchedTerm.Focus();
                })
                .DisposeWith(disposable);

            // When the popup closes from the view side, false is sent back so that IsDropDownOpen
            // keeps matching what is shown.
            Observable.FromEventPattern(handler => popup.Closed += handler, handler => popup.Closed -= handler)
                .Subscribe(_ => viewModel.IsDropDownOpen.Accept(false))
                .DisposeWith(disposable);

            this.Bind(viewModel, vm => vm.SearchedName, view => view.searchedTerm.Text)
                .DisposeWith(disposable);

            // Keys that map to a drop-down operation go to the view model, and keys that map to
            // None are filtered out. The key events are not marked handled, so the TextBox still
            // receives every key.
            searchedTerm.Events().PreviewKeyDown
                .Select(args => args.Key.ToDropDownKeyboardOperation())
                .Where(operation => operation != None)
                .Subscribe(viewModel.KeyPressed.Accept)
                .DisposeWith(disposable);

            viewModel.Results
                .ObserveOnMainThread()
                .Subscribe(items => results.ItemsSource = items)
                .DisposeWith(disposable);

            // The ResetScrollToTop and BringIndexIntoView helpers return the handlers given to
            // Subscribe. The list jumps to the top on a reset and keeps the focused index in view.
            viewModel.ResetScrollToTop.ObserveOnMainThread().Subscribe(results.ResetScrollToTop()).DisposeWith(disposable);
            viewModel.FocusedIndex.ObserveOnMainThread().Subscribe(results.BringIndexIntoView()).DisposeWith(disposable);

            // The loading and initial-sync panels are collapsed whenever their flag is false.
            viewModel.IsLoading
                .Subscribe(isLoading => loadingPanel.Visibility = isLoading.CollapseIfFalse())
                .DisposeWith(disposable);

            viewModel.IsInitialSyncRunning
                .Subscribe(isRunning => initialSyncPanel.Visibility = isRunning.CollapseIfFalse())
                .DisposeWith(disposable);

            viewModel.Workspaces
                .Subscribe(workspaces => workspaceList.ItemsSource = workspaces)
                .DisposeWith(disposable);
            // The workspace list shows each workspace's Name rather than its default text.
            workspaceList.DisplayMemberPath = nameof(Workspace.Name);

            // Null selections are skipped, so the header keeps the last workspace's name and logo.
            viewModel.WhenAnyValue(vm => vm.SelectedWorkspace)
                .WhereNotNull()
                .ObserveOnMainThread()
                .Subscribe(workspace =>
                {
                    selectedWorkspaceName.Text = workspace.Name;
                    // A null LogoUrl gives a null Source, so no logo is drawn.
                    selectedWorkspaceLogo.Source = getImageSourceFromUrl(workspace.LogoUrl);
                })
                .DisposeWith(disposable);

            viewModel.IsWorkspaceSelectable
                .Subscribe(isSelectable => workspacePanel.IsEnabled = isSelectable)
                .DisposeWith(disposable);

            // A disabled panel receives no mouse clicks, so the flyout opens only while a
            // workspace can be selected.
            workspacePanel.Events().MouseLeftButtonUp
                .Subscribe(_ => workspaceFlyout.ShowAt(workspacePanel))
                .DisposeWith(disposable);

            // The selection is read from SelectedItem, and an item that is null or not a Workspace
            // is ignored.
            Observable.FromEventPattern<SelectionChangedEventHandler, SelectionChangedEventArgs>(
                    handler => workspaceList.SelectionChanged += handler, handler => workspaceList.SelectionChanged -= handler)
                .Select(_ => workspaceList.SelectedItem as Workspace)
                .WhereNotNull()
                .Subscribe(workspace =>
                {
                    viewModel.SelectWorkspaceById(workspace.Id);
                    // The flyout is hidden only after the view model has been given the chosen
                    // workspace's id.
                    workspaceFlyout.Hide();
                })
                .DisposeWith(disposable);

            viewModel.IsCreateNewProjectButtonVisible
                .ObserveOnMainThread()
                .Subscribe(isVisible => createNewProjectButton.Visibility = isVisible.CollapseIfFalse())
                .DisposeWith(disposable);

            createNewProjectButton.Content = Weldeza.Shared.Resources.CreateNewProject;
            // Every click passes ButtonClick as the command parameter, so the view model can tell
            // that creation came from the button.
            this.BindCommand(viewModel, vm => vm.CreateProjectClick, view => view.createNewProjectButton,
                    Observable.Return(EntityCreationAction.ButtonClick))
                .DisposeWith(disposable);

            manageProjectsButton.Content = Weldeza.Shared.Resources.Projects;
            this.BindCommand(viewModel, vm => vm.OpenProjects, view => view.manageProjectsButton)
                .DisposeWith(disposable);

            // Each value the OpenProjects command emits is passed to Browser.OpenUrl, so pressing
            // the button opens that address in the browser.
            viewModel.OpenProjects
                .Subscribe(Browser.OpenUrl)
                .DisposeWith(disposable);

            // Both dialogs stay attached to this control until the subscription scope is disposed.
            viewModel.CreateProjectDialog.BindToView(this).DisposeWith(disposable);
            viewModel.ArchiveProjectDialog.BindToView(this).DisposeWith(disposable);
        }

        /// <summary>
        /// A null url yields no image; a relative url is accepted as well as an absolute one.
        /// </summary>
        private static ImageSource getImageSourceFromUrl(string url) => url != null
            ? new System.Windows.Media.Imaging.BitmapImage(new System.Uri(url, System.UriKind.RelativeOrAbsolute))
            : null;
    }
}
