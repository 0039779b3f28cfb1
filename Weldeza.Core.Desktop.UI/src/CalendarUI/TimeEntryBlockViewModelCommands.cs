/*
 * Bundles every command a calendar time entry block can invoke into one record, so they are passed
 * around together. Most take the block's TimeEntryBlockViewModel as parameter, while opening the
 * edit dialog takes an EditTimeEntryDialogViewModelInput.
 */
using System.Reactive;
using Weldeza.Core.Desktop.UI.ViewModels;
using ReactiveUI;

namespace Weldeza.Core.Desktop.UI.CalendarUI
{
    /// <summary>
    /// Positional record, so equality compares all twelve commands. Unlike the rest, the two Change
    /// commands output a TimeEntryBlockViewModel instead of Unit.
    /// </summary>
    public record TimeEntryBlockViewModelCommands(
        ReactiveCommand<EditTimeEntryDialogViewModelInput, Unit> OpenEditDialog,
        RelayCommand<TimeEntryBlockViewModel> RemoveTimeEntry,
        RelayCommand<TimeEntryBlockViewModel> ContinueTimeEntry,
        RelayCommand<TimeEntryBlockViewModel> StartTimeEntryFromEnd,
        RelayCommand<TimeEntryBlockViewModel> CreateTimeEntryFromEnd,
        RelayCommand<TimeEntryBlockViewModel> SplitTimeEntry,
        ReactiveCommand<TimeEntryBlockViewModel, Unit> PinAsFavorite,
        RelayCommand<TimeEntryBlockViewModel> CreateDesktopShortcut,
        ReactiveCommand<TimeEntryBlockViewModel, TimeEntryBlockViewModel> ChangeFirstTimeEntryStopCommand,
        ReactiveCommand<TimeEntryBlockViewModel, TimeEntryBlockViewModel> ChangeLastTimeEntryStartCommand,
        RelayCommand<TimeEntryBlockViewModel> AcceptTimeEntrySuggestion,
        RelayCommand<TimeEntryBlockViewModel> DismissTimeEntrySuggestion);
}
