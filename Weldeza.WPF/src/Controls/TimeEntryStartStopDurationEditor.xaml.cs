using System;
using System.Windows;
using ReactiveUI;
using Weldeza.Core.Desktop.UI.ViewModels;

namespace Weldeza.WPF.Controls
{
    /// <summary>
    /// Duration box of the timer, with a stop button while an entry runs; ViewModel is the editor
    /// of the running entry, or null when nothing runs.
    /// </summary>
    public partial class TimeEntryStartStopDurationEditor : ReactiveUserControl<EditTimeEntryDialogViewModel>
    {
        public TimeEntryStartStopDurationEditor()
        {
            InitializeComponent();

            this.WhenAnyValue(view => view.ViewModel)
                .Subscribe(running => StopButton.Visibility = running is null ? Visibility.Collapsed : Visibility.Visible);
        }
    }
}
