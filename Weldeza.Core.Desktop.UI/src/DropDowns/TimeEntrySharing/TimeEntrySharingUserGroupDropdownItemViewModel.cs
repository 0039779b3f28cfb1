/*
 * A sharing drop-down entry for a user group that exposes the members' formatted names and a label
 * made of the group name followed by the member count in parentheses. For example, a group with 3
 * users gives "Name (3)".
 */
using System.Linq;
using Weldeza.Shared.Model.Extensions;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Models;

namespace Weldeza.Core.Desktop.UI.DropDowns.TimeEntrySharing;

public class TimeEntrySharingUserGroupDropdownItemViewModel : TimeEntrySharingDropDownItemViewModel
{
    public UserAccountGroup Group { get; }
    public string UsersNames => Group.Users.FormatUserNames();
    public string NameAndCount => $"{Name} ({Group.Users.Count})";

    public TimeEntrySharingUserGroupDropdownItemViewModel(UserAccountGroup group, int index, bool isChecked, System.Action<TimeEntrySharingDropDownItemViewModel> select)
    : base(group.Name, index, isChecked, select)
    {
        Group = group;
        UserServerIds = group.Users.Select(u => u.ServerId).ToArray();
        // The hash is built from the members' server ids, not from the group id.
        var hashCode = new System.HashCode();
        hashCode = hashCode.CombineItems(UserServerIds);
        HashCode = hashCode.ToHashCode();
    }
}
