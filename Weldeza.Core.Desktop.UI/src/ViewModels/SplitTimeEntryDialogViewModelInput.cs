/*
 * Carries the time entry to split and the split's origin into SplitTimeEntryDialogViewModel.
 */
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Analytics;

namespace Weldeza.Core.Desktop.UI.ViewModels
{
    public record SplitTimeEntryDialogViewModelInput(
        TimeEntry TimeEntryToSplit,
        SplitTimeEntryOrigin Origin);
}
