/*
 * Hosts a flyout that lists setup items and shows a detail card for the chosen one, binding a
 * SetupAssistantViewModel to the controls on each activation. View-model streams fill the active
 * and previously viewed lists, show or hide the whole control and open the flyout. A click on an
 * item in either list runs OpenSetupCard, and its result swaps the list grid for a card built for
 * the item's type. The card's action and skip commands hide the flyout and reset it to the list,
 * and every close is reported back to the view model.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Windows;
using ReactiveUI;
using Weldeza.Core.Desktop.UI.ViewModels.Controls;
using Weldeza.WPF.Extensions;
using Weldeza.Shared.Models.SetupAssistant;
using Weldeza.Shared;
using Weldeza.Shared.Models;
using System.Reactive.Linq;
using System.Windows.Controls.Primitives;
using Weldeza.Shared.Extensions;

namespace Weldeza.WPF.Controls
{
    public partial class SetupAssistant : ReactiveUserControl<SetupAssistantViewModel>
    {
        public SetupAssistant()
        {
            InitializeComponent();

            // Subscriptions are made in onActivated and disposed when the view deactivates.
            this.WhenActivated(
                onActivated
            );
        }

        private void onActivated(CompositeDisposable disposable)
        {
            this.WhenAnyViewModel(setupViewModelSubscriptions)
                .DisposeWith(disposable);
        }

        /// <summary>
        /// Every subscription below is added to the given disposable, so they all end together and
        /// a later activation does not stack duplicates.
        /// </summary>
        private void setupViewModelSubscriptions(SetupAssistantViewModel viewModel, CompositeDisposable disposable)
        {
            // Each emission replaces the whole list, and work that touches controls is moved to
            // the main thread because WPF controls may only be used from their dispatcher thread.
            viewModel.ActiveSetupItems
                .ObserveOnMainThread()
                .Subscribe(items =>
                {
                    ActiveItemsControl.ItemsSource = items;
                    // The badge shows only while at least one active item exists; an empty
                    // sequence collapses it.
                    ActiveItemsBadge.Visibility = items.Any().CollapseIfFalse();
                })
                .DisposeWith(disposable);

            viewModel.PreviouslyViewedSetupItems
                .ObserveOnMainThread()
                .Subscribe(updatePreviouslyViewedPanel)
                .DisposeWith(disposable);

            viewModel.IsVisible
                .ObserveOnMainThread()
                .Subscribe(isVisible => Visibility = isVisible.CollapseIfFalse())
                .DisposeWith(disposable);

            // Only true values open the flyout; false does nothing here, since closing is observed
            // through the flyout's Closed event instead.
            viewModel.IsOpened
                .Where(isOpened => isOpened)
                .ObserveOnMainThread()
                .Subscribe(_ => showFlyout())
                .DisposeWith(disposable);

            NavigatorButton.Events().Click
                .Subscribe(_ => showFlyout())
                .DisposeWith(disposable);

            // Closed is a plain event, so the handler is removed when the disposable ends;
            // otherwise each activation would add another handler and report one close several
            // times.
            SetupAssistantFlyout.Closed += onFlyoutClosed;
            Disposable.Create(() => SetupAssistantFlyout.Closed -= onFlyoutClosed).DisposeWith(disposable);

            // A click on an item of either list opens its card.
            Observable.Merge(itemClicks(ActiveItemsControl), itemClicks(PreviouslyViewedItemsControl))
                .InvokeCommand(viewModel.OpenSetupCard)
                .DisposeWith(disposable);

            // The card is driven by the command's results rather than the raw clicks, so a card
            // appears only once OpenSetupCard has run and produced the item.
            viewModel.OpenSetupCard
                .ObserveOnMainThread()
                .Subscribe(openSetupCard)
                .DisposeWith(disposable);

            this.BindCommand(viewModel, vm => vm.CardAction, view => view.ActionButton).DisposeWith(disposable);
            this.BindCommand(viewModel, vm => vm.CardSkip, view => view.SkipButton).DisposeWith(disposable);

            // Either card button hides the flyout once its command produces a result, which also
            // resets the flyout to the item list.
            Observable.Merge(viewModel.CardAction, viewModel.CardSkip)
                .ObserveOnMainThread()
                .Subscribe(_ => hideFlyout())
                .DisposeWith(disposable);

            // Preferences open as a child of the window that hosts this control.
            viewModel.OpenPreferences
                .ObserveOnMainThread()
                .Subscribe(preferences => Window.GetWindow(this).OpenChildWindow(preferences))
                .DisposeWith(disposable);

            viewModel.OpenUrl
                .Subscribe(Browser.OpenUrl)
                .DisposeWith(disposable);

            // The three creation dialogs are bound to this view for the same lifetime as the other
            // subscriptions.
            viewModel.CreateProjectDialog.BindToView(this).DisposeWith(disposable);
            viewModel.CreateGoalDialog.BindToView(this).DisposeWith(disposable);
            viewModel.CreateFavoriteDialog.BindToView(this).DisposeWith(disposable);
        }

        /// <summary>
        /// Click is a bubbling routed event, so one handler on the items control catches clicks
        /// from any button inside its item templates. The item is read from the DataContext of the
        /// clicked element; a source that is not a FrameworkElement, or whose data context is not a
        /// SetupAssistantItem, gives null and is dropped.
        /// </summary>
        private static IObservable<SetupAssistantItem> itemClicks(UIElement itemsControl)
            => Observable.FromEventPattern<RoutedEventHandler, RoutedEventArgs>(
                    handler => itemsControl.AddHandler(ButtonBase.ClickEvent, handler),
                    handler => itemsControl.RemoveHandler(ButtonBase.ClickEvent, handler))
                .Select(click => (click.EventArgs.OriginalSource as FrameworkElement)?.DataContext as SetupAssistantItem)
                .Where(item => item != null);

        private void showFlyout()
        {
            SetupAssistantFlyout.ShowAt(NavigatorButton);
        }

        /// <summary>
        /// Runs for every close, whether from hideFlyout or from the user dismissing the flyout;
        /// ViewModel can be null when none is set.
        /// </summary>
        private void onFlyoutClosed(object sender, object e)
        {
            ViewModel?.ReportSetupAssistantWasClosed();
        }

        /// <summary>
        /// The card is collapsed before hiding so the next opening of the flyout shows the item
        /// list, not the last card.
        /// </summary>
        private void hideFlyout()
        {
            collapseSetupCard();
            SetupAssistantFlyout.Hide();
        }

        /// <summary>
        /// A new card control is built on every call, so cards that read local settings in their
        /// constructor reflect the intent current at the moment the card is opened.
        /// </summary>
        private void openSetupCard(SetupAssistantItem item)
        {
            SetupItemsGrid.Visibility = Visibility.Collapsed;
            SetupCardGrid.Visibility = Visibility.Visible;

            SetupCardTitle.Text = item.Subtitle;
            SetupCardSubtitle.Text = item.EffortHint;

            // Both buttons are reset to visible first because the BillableHours and MobileApp
            // cases collapse the skip button; without this, skip would stay hidden on the next
            // card opened.
            SkipButton.Visibility = Visibility.Visible;
            ActionButton.Visibility = Visibility.Visible;

            switch (item.Type)
            {
                case SetupAssistantItemType.Projects:
                    CardContent.Content = new ProjectsSetupCard();
                    ActionButton.Content = Shared.Resources.SetupProjects;
                    break;

                case SetupAssistantItemType.ManualMode:
                    CardContent.Content = new ManualModeSetupCard();
                    ActionButton.Content = Shared.Resources.ManualMode;
                    break;

                case SetupAssistantItemType.CalendarIntegration:
                    CardContent.Content = new CalendarIntegrationSetupCard();
                    ActionButton.Content = Shared.Resources.ConnectCalendar;
                    break;

                case SetupAssistantItemType.Tags:
                    CardContent.Content = new TagsSetupCard();
                    ActionButton.Content = Shared.Resources.SetupTags;
                    break;

                case SetupAssistantItemType.Timeline:
                    CardContent.Content = new TimelineSetupCard();
                    ActionButton.Content = Shared.Resources.EnableTimeline;
                    break;

                case SetupAssistantItemType.Goals:
                    CardContent.Content = new GoalsSetupCard();
                    ActionButton.Content = Shared.Resources.SetFirstGoal;
                    break;

                case SetupAssistantItemType.Reports:
                    CardContent.Content = new ReportsSetupCard();
                    ActionButton.Content = Shared.Resources.ShowReports;
                    break;

                case SetupAssistantItemType.IdleDetection:
                    CardContent.Content = new IdleDetectionSetupCard();
                    ActionButton.Content = Shared.Resources.SetupIdleDetection;
                    break;

                case SetupAssistantItemType.PomodoroMode:
                    CardContent.Content = new PomodoroModeSetupCard();
                    ActionButton.Content = Shared.Resources.SetupPomodoro;
                    break;

                case SetupAssistantItemType.BillableHours:
                    CardContent.Content = new BillableHoursSetupCard();
                    ActionButton.Content = Shared.Resources.GotIt;
                    SkipButton.Visibility = Visibility.Collapsed;
                    break;

                case SetupAssistantItemType.MobileApp:
                    CardContent.Content = new MobileAppSetupCard();
                    ActionButton.Content = Shared.Resources.GotIt;
                    SkipButton.Visibility = Visibility.Collapsed;
                    break;

                case SetupAssistantItemType.Autotracker:
                    CardContent.Content = new AutotrackerSetupCard();
                    ActionButton.Content = Shared.Resources.SetupAutotracker;
                    break;

                case SetupAssistantItemType.Minitimer:
                    CardContent.Content = new MinitimerSetupCard();
                    ActionButton.Content = Shared.Resources.EnableMinitimer;
                    break;

                case SetupAssistantItemType.Shortcuts:
                    CardContent.Content = new ShortcutsSetupCard();
                    ActionButton.Content = Shared.Resources.SetupShortcuts;
                    break;

                case SetupAssistantItemType.Reminders:
                    CardContent.Content = new RemindersSetupCard();
                    ActionButton.Content = Shared.Resources.SetupReminders;
                    break;

                case SetupAssistantItemType.Tasks:
                    CardContent.Content = new TasksSetupCard();
                    ActionButton.Content = Shared.Resources.SetupTasks;
                    break;

                case SetupAssistantItemType.Favorites:
                    CardContent.Content = new FavoritesSetupCard();
                    ActionButton.Content = Shared.Resources.SetupFavorites;
                    break;
            }

            // Starts each card at its top rather than at the scroll offset left by the previous
            // card.
            CardContent.ScrollToTop();
        }

        /// <summary>
        /// Returns from a card to the item list while keeping the flyout open.
        /// </summary>
        private void backClicked(object sender, RoutedEventArgs e)
        {
            collapseSetupCard();
        }

        private void collapseSetupCard()
        {
            SetupCardGrid.Visibility = Visibility.Collapsed;
            SetupItemsGrid.Visibility = Visibility.Visible;
        }

        private void updatePreviouslyViewedPanel(System.Collections.Generic.IEnumerable<SetupAssistantItem> items)
        {
            PreviouslyViewedItemsControl.ItemsSource = items;
            // The panel is collapsed for an empty sequence and shown otherwise.
            PreviouslyViewedPanel.Visibility = items.Any() ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
