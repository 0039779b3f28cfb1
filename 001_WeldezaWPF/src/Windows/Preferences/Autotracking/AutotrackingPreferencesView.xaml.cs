using System.Reactive.Disposables;
using ReactiveUI;
using Weldeza.Core.Desktop.UI.ViewModels;
using Weldeza.Shared.Extensions;
using Weldeza.WPF.Extensions;

namespace Weldeza.WPF.Windows.Preferences.Autotracking
{
    public partial class AutotrackingPreferencesView : ReactiveUserControl<AutotrackingPreferencesViewModel>
    {
        /// <summary>
        /// Preferences page for switching automatic tracking on or off, its delay and its list of
        /// rules.
        /// </summary>
        public AutotrackingPreferencesView()
        {
            InitializeComponent();

            this.WhenActivated(onActivated);
        }
    }
}
