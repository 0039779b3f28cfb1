/*
 * Bundles the commands a by-properties group row binds to: collapsing and expanding, continuing,
 * removing, splitting and pinning an entry, creating shortcuts and auto-tracker rules, handling
 * suggestions and opening the edit dialog. The caller builds every command and passes it in. The
 * constructor only stores them in get-only properties, so the set stays fixed for the object's
 * lifetime. Most take the group view model as their parameter.
 */
using System.Reactive;
using ReactiveUI;
using Weldeza.Core.Desktop.UI.TimeEntryGrouping;
using Weldeza.Core.Desktop.UI.ViewModels;
using Weldeza.Shared;

namespace Weldeza.Core.Desktop.UI.TimeEntryGrouping
{
    public class TimeEntryByPropertiesGroupCommands
    {
        public RelayCommand<IGroupViewModel> CollapseExpand { get; }
        public RelayCommand<TimeEntryByPropertiesGroupViewModel> Continue { get; }
        public RelayCommand<bool> CollapseExpandAllDays { get; }
        public RelayCommand<TimeEntryByPropertiesGroupViewModel> RemoveTimeEntry { get; }
        /// <summary>
        /// These two are ReactiveCommands returning Unit, unlike the RelayCommands around them, so
        /// callers can observe their execution and results.
        /// </summary>
        public ReactiveCommand<TimeEntryByPropertiesGroupViewModel, Unit> PinAsFavorite { get; }
        public ReactiveCommand<TimeEntryByPropertiesGroupViewModel, Unit> SplitTimeEntry { get; }
        public RelayCommand<TimeEntryByPropertiesGroupViewModel> CreateDesktopShortcut { get; }
        public RelayCommand<TimeEntryByPropertiesGroupViewModel> AddAsAutoTrackerRule { get; }
        public RelayCommand<TimeEntryByPropertiesGroupViewModel> RemoveTimeEntryByKeyboardShortcut { get; }
        public RelayCommand<IGroupViewModel> Expand { get; }
        public RelayCommand<TimeEntryByPropertiesGroupViewModel> CollapseCurrentOrParentGroup { get; }
        /// <summary>
        /// OpenEditDialog takes an EditTimeEntryDialogViewModelInput instead of a group view model,
        /// so the caller decides what the dialog opens with.
        /// </summary>
        public RelayCommand<EditTimeEntryDialogViewModelInput> OpenEditDialog { get; }
        public RelayCommand<TimeEntryByPropertiesGroupViewModel> AcceptTimeEntrySuggestionCommand { get; }
        public RelayCommand<TimeEntryByPropertiesGroupViewModel> DismissTimeEntrySuggestionCommand { get; }

        /// <summary>
        /// The parameter order differs from the property order: removeTimeEntryByKeyboard comes
        /// fifth and openEditDialog last. Callers must match by position or use named arguments,
        /// since several parameters share a type and a swap would still compile.
        /// </summary>
        public TimeEntryByPropertiesGroupCommands(
                RelayCommand<IGroupViewModel> collapseExpand,
                RelayCommand<TimeEntryByPropertiesGroupViewModel> continueTimeEntry,
                RelayCommand<bool> collapseExpandAllDays,
                RelayCommand<TimeEntryByPropertiesGroupViewModel> removeTimeEntry,
                RelayCommand<TimeEntryByPropertiesGroupViewModel> removeTimeEntryByKeyboard,
                ReactiveCommand<TimeEntryByPropertiesGroupViewModel, Unit> pinAsFavorite,
                ReactiveCommand<TimeEntryByPropertiesGroupViewModel, Unit> splitTimeEntry,
                RelayCommand<TimeEntryByPropertiesGroupViewModel> createDesktopShortcut,
                RelayCommand<TimeEntryByPropertiesGroupViewModel> addAsAutoTrackerRule,
                RelayCommand<IGroupViewModel> expand,
                RelayCommand<TimeEntryByPropertiesGroupViewModel> collapseCurrentOrParentGroup,
                RelayCommand<TimeEntryByPropertiesGroupViewModel> acceptTimeEntrySuggestion,
                RelayCommand<TimeEntryByPropertiesGroupViewModel> dismissTimeEntrySuggestion,
                RelayCommand<EditTimeEntryDialogViewModelInput> openEditDialog)
        {
            CollapseExpand = collapseExpand;
            Continue = continueTimeEntry;
            CollapseExpandAllDays = collapseExpandAllDays;
            RemoveTimeEntry = removeTimeEntry;
            PinAsFavorite = pinAsFavorite;
            SplitTimeEntry = splitTimeEntry;
            CreateDesktopShortcut = createDesktopShortcut;
            AddAsAutoTrackerRule = addAsAutoTrackerRule;
            // removeTimeEntryByKeyboard is stored under the longer property name
            // RemoveTimeEntryByKeyboardShortcut.
            RemoveTimeEntryByKeyboardShortcut = removeTimeEntryByKeyboard;
            Expand = expand;
            CollapseCurrentOrParentGroup = collapseCurrentOrParentGroup;
            // The two suggestion properties carry a Command suffix that their parameters lack.
            AcceptTimeEntrySuggestionCommand = acceptTimeEntrySuggestion;
            DismissTimeEntrySuggestionCommand = dismissTimeEntrySuggestion;
            OpenEditDialog = openEditDialog;
        }
    }
}
