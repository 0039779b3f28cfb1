/*
 * Connects a list view model to a WPF control. On activation it subscribes to the view model's
 * streams, moves each update onto the main thread, and applies it to the item list, the state
 * placeholders, the setup assistant, the dialogs and the onboarding hint. Keyboard focus inside
 * the list flows back the other way, into the view model's FocusedItem. Every subscription is
 * added to the activation's CompositeDisposable, so all of them end when the view deactivates.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using ReactiveUI;
using Weldeza.Core.Desktop.UI;
using Weldeza.Core.Desktop.UI.ViewModels;
using Weldeza.Core.Desktop.UI.TimeEntryGrouping;
using Weldeza.Core.Desktop.UI.ViewModels.Controls;
using Weldeza.Core.Extensions;
using Weldeza.Shared.Extensions;
using Weldeza.WPF.Extensions;

namespace Weldeza.WPF.Views
{
    public partial class ListView : ReactiveUserControl<ListViewModel>
    {
        public ListView()
        {
            // Must run before activation, because it creates the named elements such as
            // favoritesPanel and timeEntriesItemControl that onActivated uses.
            InitializeComponent();

            // ReactiveUI runs onActivated only once the view is activated, so ViewModel is already
            // set there.
            this.WhenActivated(onActivated);
        }

        private void onActivated(CompositeDisposable disposable)
        {
            // Assigned directly rather than bound, so the favourites panel keeps the sub view
            // model it had when activation began.
            favoritesPanel.ViewModel = ViewModel.FavoritesViewModel;

            // Each emitted collection replaces ItemsSource as a whole, and the assignment runs on
            // the main thread because WPF controls reject changes from other threads.
            ViewModel.TimeEntries
                .ObserveOnMainThread()
                .Subscribe(items => timeEntriesItemControl.ItemsSource = items)
                .DisposeWith(disposable);

            // The tip row's Shortcuts button returns the preferences window it opens.
            ViewModel.TimeEntries
                .Select(items => items.OfType<CallToActionViewModel>().FirstOrDefault())
                .WhereNotNull()
                .DistinctUntilChanged()
                .Select(callToAction => callToAction.OpenShortcutsPreferences)
                .Switch()
                .ObserveOnMainThread()
                .Subscribe(preferences => Window.GetWindow(this).OpenChildWindow(preferences))
                .DisposeWith(disposable);

            // WhenAnyValue emits the current value at once and then each change, so the assistant
            // is filled on activation as well.
            ViewModel.WhenAnyValue(vm => vm.SetupAssistantViewModel)
                .ObserveOnMainThread()
                .Subscribe(updateSetupAssistant)
                .DisposeWith(disposable);

            // Emits the current state immediately too, so the placeholders are correct as soon as
            // the view shows.
            ViewModel.WhenAnyValue(vm => vm.State)
                .ObserveOnMainThread()
                .Subscribe(showState)
                .DisposeWith(disposable);

            // Each dialog interaction is tied to this view through BindToView, and that link lasts
            // only as long as the activation.
            ViewModel.OpenEditTimeEntryDialog.BindToView(this).DisposeWith(disposable);
            ViewModel.OpenSplitDialog.BindToView(this).DisposeWith(disposable);
            ViewModel.DeleteTimeEntryDialog.BindToView(this).DisposeWith(disposable);
            ViewModel.FavoriteAlreadyExistsDialog.BindToView(this).DisposeWith(disposable);
            ViewModel.FavoriteMissingDescriptionAndProjectDialog.BindToView(this).DisposeWith(disposable);
            ViewModel.SplitTimeEntryRestrictionDialog.BindToView(this).DisposeWith(disposable);

            // OriginalSource is the element deep inside a row's template that took focus; its
            // DataContext carries the row's view model, and focus on anything else is dropped.
            timeEntriesItemControl.Events().GotKeyboardFocus
                .Select(args => (args.OriginalSource as FrameworkElement)?.DataContext as IGroupViewModel)
                .WhereNotNull()
                .Subscribe(setFocusedItem)
                .DisposeWith(disposable);

            // The filter clears the focused item only when, at the time of the event, focus is no
            // longer anywhere inside the list.
            timeEntriesItemControl.Events().LostKeyboardFocus
                .Where(_ => !timeEntriesItemControl.IsKeyboardFocusWithin)
                .Subscribe(clearFocusedItem)
                .DisposeWith(disposable);

            // Runs last, after ItemsSource is already being fed, so container generation can
            // trigger hint placement.
            setupOnboarding(disposable);
        }

        /// <summary>
        /// Instead of the list: a welcome for new users, a note when there is nothing recent, or
        /// the loading placeholder.
        /// </summary>
        private void showState(ListViewModel.ListViewState state)
        {
            // The three comparisons exclude one another, so at most one placeholder is visible;
            // any other state collapses all three.
            welcomeView.Visibility = VisibilityConverterExtensions.CollapseIfFalse(state == ListViewModel.ListViewState.IsNewUser);
            noRecentEntriesView.Visibility = VisibilityConverterExtensions.CollapseIfFalse(state == ListViewModel.ListViewState.NoEntriesForOldUser);
            loadingView.Visibility = VisibilityConverterExtensions.CollapseIfFalse(state == ListViewModel.ListViewState.Loading);
        }

        void updateSetupAssistant(SetupAssistantViewModel viewModel)
        {
            SetupAssistant.ViewModel = viewModel;
        }

        private void setupOnboarding(CompositeDisposable disposable)
        {
            // The hint's controls run these view model commands: one skips this step, the other
            // dismisses the whole basic onboarding flow.
            onboardingHintTimeEntryList.SkipStep = ViewModel.SkipTimeEntryListHint;
            onboardingHintTimeEntryList.DismissFlow = ViewModel.DismissBasicOnboarding;

            // The popup's IsOpen follows the view model's stream until deactivation.
            ViewModel.ShowTimeEntryListHint.BindTo(this, view => view.onboardingHintTimeEntryList.IsOpen)
                .DisposeWith(disposable);

            // Containers exist only after the generator reports a status change, so placement is
            // retried on each change until basic onboarding completes.
            timeEntriesItemControl.ItemContainerGenerator.Events().StatusChanged
                .TakeUntil(ViewModel.IsBasicOnboardingCompleted.Where(CommonFunctions.IsTrue))
                .ObserveOnMainThread()
                .Subscribe(placeOnboardingHint)
                .DisposeWith(disposable);
        }

        /// <summary>
        /// Does nothing until both the goals container and the first time entry group container
        /// have been generated.
        /// </summary>
        void placeOnboardingHint()
        {
            var items = timeEntriesItemControl.Items;
            var firstGroup = items.OfType<GoalsViewModel>().FirstOrDefault();
            var itemGenerator = timeEntriesItemControl.ItemContainerGenerator;

            // When the goals container is not generated yet, nothing happens, and the next
            // StatusChanged tries again.
            if (!(itemGenerator.ContainerFromItem(firstGroup) is FrameworkElement firstGroupElement))
                return;
            
            var secondGroup = items.OfType<TimeEntryByPropertiesGroupViewModel>().FirstOrDefault();
            // The hint belongs between the goals section and the first grouped entry, so both
            // containers must exist.
            if (!(itemGenerator.ContainerFromItem(secondGroup) is FrameworkElement secondGroupElement))
                return;

            // Bottom left corner of the goals section in its own coordinates, mapped into the
            // list's space.
            var firstGroupBottomLeftPoint = new Point(0, firstGroupElement.ActualHeight);
            // The transform works because the container comes from the list's own generator and is
            // therefore a visual descendant of the list.
            var screenBottomLeft = firstGroupElement
                .TransformToAncestor(timeEntriesItemControl)
                .Transform(firstGroupBottomLeftPoint);
            // The relative popup sits at the goals section's bottom. For example,
            // a 120 bottom gives an offset of 120.
            var verticalOffset = screenBottomLeft.Y;
            
            // Relative placement measures VerticalOffset from the placement target's top-left
            // corner.
            onboardingHintTimeEntryList.PopupPlacement = PlacementMode.Relative;
            onboardingHintTimeEntryList.VerticalOffset = verticalOffset;
        }

        private void setFocusedItem(IGroupViewModel groupItem)
        {
            // Each newly focused row is pushed to the view model's FocusedItem.
            ViewModel.FocusedItem.Accept(groupItem);
        }

        /// <summary>
        /// Any keyboard focus loss clears the focused item, whatever the event arguments hold.
        /// </summary>
        private void clearFocusedItem(KeyboardFocusChangedEventArgs e)
        {
            // Null tells the view model that no row holds focus.
            ViewModel.FocusedItem.Accept(null);
        }
    }
}
