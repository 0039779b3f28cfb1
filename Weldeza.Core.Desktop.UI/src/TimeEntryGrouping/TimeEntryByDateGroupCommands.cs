/*
 * Holds the two commands a by-date group uses, one to collapse or expand a single group and one
 * for all days; the caller supplies both and they can't be replaced afterwards.
 */
using Weldeza.Shared;

namespace Weldeza.Core.Desktop.UI.TimeEntryGrouping
{
    public class TimeEntryByDateGroupCommands
    {
        public RelayCommand<IGroupViewModel> CollapseExpand { get; }
        public RelayCommand<bool> CollapseExpandAllDays { get; }

        public TimeEntryByDateGroupCommands(
                RelayCommand<IGroupViewModel> collapseExpand,
                RelayCommand<bool> collapseExpandAllDays)
        {
            CollapseExpand = collapseExpand;
            CollapseExpandAllDays = collapseExpandAllDays;
        }
    }
}
