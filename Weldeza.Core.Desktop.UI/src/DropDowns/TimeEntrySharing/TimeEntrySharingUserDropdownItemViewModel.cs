/*
 * A sharing drop-down entry for one user that passes the user's name to the base entry, records
 * the user's server id as its only member id, and hashes on that id.
 */
using Weldeza.Shared.Models;

namespace Weldeza.Core.Desktop.UI.DropDowns.TimeEntrySharing;

public class TimeEntrySharingUserDropdownItemViewModel : TimeEntrySharingDropDownItemViewModel
{
    public UserAccount User { get; }
    
    public TimeEntrySharingUserDropdownItemViewModel(UserAccount user, int index, bool isChecked, System.Action<TimeEntrySharingDropDownItemViewModel> select)
        : base(user.Name, index, isChecked, select)
    {
        User = user;
        UserServerIds = [user.ServerId];
        HashCode = user.ServerId.GetHashCode();
    }
}
