/*
 * Shows a button for an empty gap in the calendar that runs the view model's command to create a
 * time entry and edit it, sized and bordered from view model values read at activation.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;
using Weldeza.Core.Desktop.UI.CalendarUI;

namespace Weldeza.WPF.Controls;

public sealed partial class GapListItem
{
    public GapListItem()
    {
        InitializeComponent();

        this.WhenActivated(disposable =>
        {
            button.Height = ViewModel.Height;

            this.BindCommand(ViewModel!, vm => vm.CreateTimeEntryAndEdit, view => view.button)
                .DisposeWith(disposable);

            // Read once at activation, not observed, so later changes to IsRunning do not update
            // the border; a running gap drops its bottom edge.
            border.BorderThickness = ViewModel.IsRunning
                ? new Thickness(1, 1, 1, 0)
                : new Thickness(1, 1, 1, 1);
        });
    }
}
