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

namespace Weldeza.WPF.Controls
{
    public partial class SetupAssistant : ReactiveUserControl<SetupAssistantViewModel>
    {
        /// <summary>
        /// Subscriptions are made in WhenActivated, so they live only while the control is
        /// activated and are recreated on each activation.
        /// </summary>
        public SetupAssistant()
        {
            InitializeComponent();

            this.WhenActivated(
                onActivated
            );
        }

        private void onActivated(CompositeDisposable disposable)
        {
            // The view-model subscriptions are tied to the activation's disposable, so they end on
            // deactivation and a replaced ViewModel does not keep old handlers alive.
            this.WhenAnyViewModel(setupViewModelSubscriptions)
                .DisposeWith(disposable);
        }

        private void showFlyout()
        {
            SetupAssistantFlyout.ShowAt(NavigatorButton);
        }

        /// <summary>
        /// ViewModel may be null while the control is not yet bound, so the report is skipped then.
        /// </summary>
        private void onFlyoutClosed(object sender, object e)
        {
            ViewModel?.ReportSetupAssistantWasClosed();
        }

        private void hideFlyout()
        {
            // The card is collapsed before hiding so that the next opening starts on the item list
            // rather than on the last card.
            collapseSetupCard();
            SetupAssistantFlyout.Hide();
        }

        /// <summary>
        /// The grids are swapped first so that only the card is shown. The skip and action buttons
        /// are made visible on every call because an earlier ViewRates or MobileApp card may have
        /// collapsed SkipButton. Each call builds a new card, so the card's intent-based text
        /// reflects the setting at that moment. An item type with no case keeps the previous card
        /// content and action label.
        /// </summary>
        private void openSetupCard(SetupAssistantItem item)
        {
            SetupItemsGrid.Visibility = Visibility.Collapsed;
            SetupCardGrid.Visibility = Visibility.Visible;

            SetupCardTitle.Text = item.Subtitle;
            SetupCardSubtitle.Text = item.EffortHint;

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

                // Informational cards have only a "got it" action, so the skip button is hidden.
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

            // CardContent is reused for every card, so it is scrolled back to the top; otherwise a
            // new card could open at the old scroll offset.
            CardContent.ScrollToTop();
        }

        private void backClicked(object sender, RoutedEventArgs e)
        {
            collapseSetupCard();
        }

        /// <summary>
        /// This is the inverse of the swap in openSetupCard and the only way back to the list, used
        /// both by the back button and by hiding the flyout.
        /// </summary>
        private void collapseSetupCard()
        {
            SetupCardGrid.Visibility = Visibility.Collapsed;
            SetupItemsGrid.Visibility = Visibility.Visible;
        }

        private void updatePreviouslyViewedPanel(System.Collections.Generic.IEnumerable<SetupAssistantItem> items)
        {
            PreviouslyViewedItemsControl.ItemsSource = items;
            // The panel is hidden when there are no items, so an empty "previously viewed" section
            // never shows. Any() enumerates the sequence once more after it is bound.
            PreviouslyViewedPanel.Visibility = items.Any() ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
