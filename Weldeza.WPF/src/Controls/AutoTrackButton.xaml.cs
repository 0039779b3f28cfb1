using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using ReactiveUI;
using Weldeza.Core.Desktop.UI.ViewModels.Autotracking;
using Weldeza.Shared.Extensions;
using Weldeza.WPF.Extensions;
using System.Windows.Controls.Primitives;

namespace Weldeza.WPF.Controls
{
    /// <summary>
    /// Opens the autotracker rule editor, over the main window, for a new rule.
    /// </summary>
    public partial class AutoTrackButton : ReactiveUserControl<AutoTrackButtonViewModel>
    {
        public AutoTrackButton()
        {
            InitializeComponent();

            this.WhenActivated(d => this.WhenAnyViewModel(setupViewModelSubscriptions).DisposeWith(d));
        }

        private void setupViewModelSubscriptions(AutoTrackButtonViewModel vm, CompositeDisposable d)
        {
            button.Events().Click
                .SelectValue(string.Empty)
                .InvokeCommand(vm.OpenAutotrackingRuleEditor)
                .DisposeWith(d);

            vm.OpenAutotrackingRuleEditor
                .ObserveOnMainThread()
                .Subscribe(editor => Application.Current.MainWindow.OpenChildWindow(editor))
                .DisposeWith(d);
        }
    }
}
