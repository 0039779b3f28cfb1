/*
 * Builds the view model behind the mini timer window by loading a TimerViewModel in Mini visual
 * mode from the root view model and keeping the window-state storage it is given. The edit command
 * reads the timer's current editable entry each time it runs, so it always acts on whatever entry
 * the shared TimerViewModel holds at that moment.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using Weldeza.Core.Desktop.UI.ViewModels.Base;
using Weldeza.Shared;
using Weldeza.Shared.Extensions.Reactive;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Settings;
using Weldeza.Storage.Settings;

namespace Weldeza.Core.Desktop.UI.ViewModels
{
    public class MiniTimerViewModel : ReactiveObject, ILoadableViewModel, IActivatableViewModel
    {
        public ISettingsStorage<WindowStateSettings> MiniTimerWindowState { get; }
        public TimerViewModel TimerViewModel { get; }

        public ViewModelActivator Activator { get; } = new ViewModelActivator();

        /// <summary>
        /// Opens the edit dialog for the running entry on the clicked part.
        /// </summary>
        public ReactiveCommand<EditTimeEntryUiElement, Unit> OpenEditTimeEntryDialogCommand { get; }

        public MiniTimerViewModel(
            IRootViewModel rootViewModel,
            ISettingsStorage<WindowStateSettings> miniTimerWindowState)
        {
            TimerViewModel = rootViewModel.Load<TimerViewModel, TimerViewModel.Input>(new TimerViewModel.Input(TimerViewModel.VisualMode.Mini));
            MiniTimerWindowState = miniTimerWindowState;
            // The dialog is requested only when EditableTimeEntry is an EditableTimeEntryViewModel
            // with a non-null TimeEntry. Otherwise the command emits a single Unit and completes,
            // so it finishes without opening anything. The clicked element is passed into the
            // dialog input.
            OpenEditTimeEntryDialogCommand = ReactiveCommand.CreateFromObservable<EditTimeEntryUiElement, Unit>(element =>
                TimerViewModel.EditableTimeEntry is EditableTimeEntryViewModel { TimeEntry: { } timeEntry }
                    ? TimerViewModel.OpenEditTimeEntryDialog.Handle(
                        new EditTimeEntryDialogViewModelInput(timeEntry, new[] { timeEntry.Id }, false, element))
                    : Observable.Return(Unit.Default));
        }
    }
}
