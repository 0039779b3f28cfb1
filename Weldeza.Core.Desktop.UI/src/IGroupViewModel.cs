/*
 * A list group that can be focused, expanded or collapsed, and compared with other groups.
 */
using System;
using Weldeza.Core.Desktop.UI.DropDowns.Clients;
using Weldeza.Core.Desktop.UI.DropDowns.Shared;

namespace Weldeza.Core.Desktop.UI
{
    public interface IGroupViewModel : IEquatable<IGroupViewModel>, IFocusableListItemViewModel
    {
        bool IsExpanded { get; set; }
    }
}
