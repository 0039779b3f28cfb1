using System;
using System.Reactive;
using System.Reactive.Disposables;
using ReactiveUI;
using Weldeza.Core.Desktop.UI.ViewModels.Base;
using Weldeza.Core.UI.ViewModels.Reports;
using Weldeza.Shared;
using Weldeza.Shared.Extensions.Reactive;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Settings;
using Weldeza.Storage.Settings;

namespace Weldeza.Core.Desktop.UI.ViewModels
{
    public class MiniTimerViewModel : ReactiveObject, ILoadableViewModel, IActivatableViewModel
    {
        /// <summary>
        /// Holds the persisted window state for the mini timer window.
        /// </summary>
        public ISettingsStorage<WindowStateSettings> MiniTimerWindowState { get; }
        public TimerViewModel TimerViewModel { get; }

        public ViewModelActivator Activator { get; } = new ViewModelActivator();

        public MiniTimerViewModel(
            IRootViewModel rootViewModel,
            ISettingsStorage<WindowStateSettings> miniTimerWindowState)
        {
            // The timer is loaded through the root view model in Mini visual mode, so this window
            // shows the compact layout of the shared timer view model.
            TimerViewModel = rootViewModel.Load<TimerViewModel, TimerViewModel.Input>(new TimerViewModel.Input(TimerViewModel.VisualMode.Mini));
            MiniTimerWindowState = miniTimerWindowState;
        }
    }
}
