/*
 * Shows today's and this week's totals in either total-hours or billable-hours mode. The figures
 * are coloured while a timer runs, and a context menu can hide the header, switch mode or open
 * reports. The constructor passes setupLayout to the PreventFlickerCausedByItemRecreation helper,
 * which writes the view model's current values straight into the controls. It also registers
 * onActivated, which keeps those controls updated through subscriptions that are disposed together
 * on deactivation. Both paths end in updateLabels and updateSummaryTotalMode, so a one-off fill
 * and a live change give the same result, and hovering a panel swaps its today figure for the week
 * figure.
 */
using Extensions;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;
using Weldeza.Core.Analytics;
using Weldeza.Core.Desktop.UI.TimeEntryGrouping;
using Weldeza.Shared.Models.Settings;
using Weldeza.WPF.Extensions;
using Weldeza.Shared.Extensions;

namespace Weldeza.WPF.Controls
{
    /// <summary>
    /// Interaction logic for SummaryTotalView.xaml
    /// </summary>
    public partial class SummaryTotalView : ReactiveUserControl<SummaryTotalViewModel>
    {
        public SummaryTotalView()
        {
            InitializeComponent();

            // setupLayout receives the view model as its argument and sets each control directly,
            // creating no subscriptions, so it has no disposal to manage.
            this.PreventFlickerCausedByItemRecreation<SummaryTotalView, SummaryTotalViewModel>(setupLayout);
            this.WhenActivated(onActivated);
        }

        private void setupLayout(SummaryTotalViewModel viewModel)
        {
            // Same rule as the IsVisible subscription in onActivated: false collapses the whole
            // control.
            Visibility = viewModel.IsVisible.CollapseIfFalse();

            TodayTotalTextBlock.Text = viewModel.TodayTotal;
            WeekTotalTextBlock.Text = viewModel.WeekTotal;

            TodayBillableTextBlock.Text = viewModel.TodayBillable;
            WeekBillableTextBlock.Text = viewModel.WeekBillable;

            // Colour and mode go through the shared helpers, so this direct fill matches what the
            // subscriptions below produce.
            updateLabels(viewModel.IsRunning);
            updateSummaryTotalMode(viewModel.SummaryTotalMode);
        }

        private void onActivated(CompositeDisposable disposable)
        {
            // View model streams are moved to the main thread before they touch any control, which
            // WPF elements require. Every subscription goes into the activation disposable and
            // ends on deactivation.
            ViewModel.WhenAnyValue(vm => vm.IsVisible)
                .Select(VisibilityConverterExtensions.CollapseIfFalse)
                .ObserveOnMainThread()
                .Subscribe(visibility => Visibility = visibility)
                .DisposeWith(disposable);

            this.OneWayBind(ViewModel, viewModel => viewModel.TodayTotal, view => view.TodayTotalTextBlock.Text)
                .DisposeWith(disposable);

            this.OneWayBind(ViewModel, viewModel => viewModel.WeekTotal, view => view.WeekTotalTextBlock.Text)
                .DisposeWith(disposable);

            this.OneWayBind(ViewModel, viewModel => viewModel.TodayBillable, view => view.TodayBillableTextBlock.Text)
                .DisposeWith(disposable);

            this.OneWayBind(ViewModel, viewModel => viewModel.WeekBillable, view => view.WeekBillableTextBlock.Text)
                .DisposeWith(disposable);

            ViewModel.WhenAnyValue(vm => vm.IsRunning)
                .ObserveOnMainThread()
                .Subscribe(updateLabels)
                .DisposeWith(disposable);

            // Hover state comes from the view's own panels rather than the view model and feeds
            // the panel-swapping helpers below.
            this.WhenAnyValue(view => view.TotalPanel.IsMouseOver)
                .Subscribe(updateTotalPanelVisibility)
                .DisposeWith(disposable);

            this.WhenAnyValue(view => view.BillablePanel.IsMouseOver)
                .Subscribe(updateBillablePanelVisibility)
                .DisposeWith(disposable);

            this.BindCommand(ViewModel, vm => vm.Hide, view => view.hideMenuItem)
                .DisposeWith(disposable);

            ViewModel.WhenAnyValue(vm => vm.SummaryTotalMode)
                .ObserveOnMainThread()
                .Subscribe(updateSummaryTotalMode)
                .DisposeWith(disposable);

            // Both menu items run the same SwitchMode command. The Observable.Return argument
            // fixes the parameter each one passes, so the total-hours item always sends
            // TotalHours.
            this.BindCommand(ViewModel, vm => vm.SwitchMode, view => view.totalHoursMenuItem, Observable.Return(SummaryTotalMode.TotalHours))
                .DisposeWith(disposable);

            this.BindCommand(ViewModel, vm => vm.SwitchMode, view => view.billableHoursMenuItem, Observable.Return(SummaryTotalMode.BillableHours))
                .DisposeWith(disposable);

            // The reports menu item and the web-app button share ViewReports but pass different
            // ExternalLinkElement values, so the command receives which element was used.
            this.BindCommand(ViewModel, vm => vm.ViewReports, view => view.viewReportsMenuItem, Observable.Return(ExternalLinkElement.TotalsHeaderMenuReports))
                .DisposeWith(disposable);

            this.BindCommand(ViewModel, vm => vm.ViewReports, view => view.exploreOnWebAppButton, Observable.Return(ExternalLinkElement.TotalsHeaderExploreOnWebApp))
                .DisposeWith(disposable);

            // Every value the ViewReports command emits is handed to Browser.OpenUrl, so the
            // browser is opened here in the view and not by the command bindings.
            ViewModel.ViewReports.Subscribe(Browser.OpenUrl).DisposeWith(disposable);
        }

        private void updateLabels(bool isRunning)
        {
            // SetResourceReference looks the brush up by key like a DynamicResource, so the text
            // follows the resource if it is replaced later. Running uses Brush.Orange; stopped
            // uses Brush.UI.
            var brushKey = isRunning ? "Brush.Orange" : "Brush.UI";
            TodayTotalTextBlock.SetResourceReference(ForegroundProperty, brushKey);
            WeekTotalTextBlock.SetResourceReference(ForegroundProperty, brushKey);
            TodayBillableTextBlock.SetResourceReference(ForegroundProperty, brushKey);
            WeekBillableTextBlock.SetResourceReference(ForegroundProperty, brushKey);
        }

        private void updateTotalPanelVisibility(bool isMouseOver)
        {
            // The two panels are exclusive: when not hovered, today shows and the week panel
            // collapses; when hovered, the reverse.
            TodayTotalPanel.Visibility = isMouseOver.CollapseIfTrue();
            WeekTotalPanel.Visibility = isMouseOver.CollapseIfFalse();
        }

        private void updateBillablePanelVisibility(bool isMouseOver)
        {
            TodayBillablePanel.Visibility = isMouseOver.CollapseIfTrue();
            WeekBillablePanel.Visibility = isMouseOver.CollapseIfFalse();
        }

        private void updateSummaryTotalMode(SummaryTotalMode mode)
        {
            // Each mode shows one panel with its menu checkmark and collapses the other pair. Any
            // other enum value matches no case and leaves the current visibility unchanged.
            switch (mode)
            {
                case SummaryTotalMode.TotalHours:
                    TotalHoursCheckmark.Visibility = Visibility.Visible;
                    TotalPanel.Visibility = Visibility.Visible;
                    BillableHoursCheckmark.Visibility = Visibility.Collapsed;
                    BillablePanel.Visibility = Visibility.Collapsed;
                    break;
                case SummaryTotalMode.BillableHours:
                    TotalHoursCheckmark.Visibility = Visibility.Collapsed;
                    TotalPanel.Visibility = Visibility.Collapsed;
                    BillableHoursCheckmark.Visibility = Visibility.Visible;
                    BillablePanel.Visibility = Visibility.Visible;
                    break;
            }
        }
    }
}
