/*
 * Shows the running time entry, its duration and today's tracked total in the tray tool tip. The
 * bindings are rebuilt for each view model the view receives.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using Weldeza.WPF.Extensions;

namespace Weldeza.WPF.Views
{
    public partial class TrayToolTipView
    {
        public TrayToolTipView()
        {
            InitializeComponent();

            this.WhenActivated(d => this.WhenAnyViewModel(
                (vm, a) =>
                {
                    // With no view model there is nothing to bind, so no bindings are created.
                    if (vm is null) return;

                    // Every binding is tied to the disposable passed in with this view model, not
                    // to the activation's.
                    vm.RunningTimeEntry.BindTo(this, view => view.textblock.TimeEntry).DisposeWith(a);
                    // When IsRunning is false, the entry, duration and separator all collapse, but
                    // the daily total stays visible.
                    vm.IsRunning.Select(VisibilityConverterExtensions.CollapseIfFalse).BindTo(this, view => view.textblock.Visibility).DisposeWith(a);
                    vm.IsRunning.Select(VisibilityConverterExtensions.CollapseIfFalse).BindTo(this, view => view.duration.Visibility).DisposeWith(a);
                    vm.RunningTimeEntryDuration.BindTo(this, view => view.duration.Text).DisposeWith(a);
                    vm.IsRunning.Select(VisibilityConverterExtensions.CollapseIfFalse).BindTo(this, view => view.separator.Visibility).DisposeWith(a);
                    vm.TotalTimeTrackedToday.BindTo(this, view => view.total.Text).DisposeWith(a);
                }).DisposeWith(d));
        }
    }
}
