/*
 * A client drop-down item that also tracks whether it has focus.
 */
using Weldeza.Core.Desktop.UI.DropDowns.Shared;

namespace Weldeza.Core.Desktop.UI.DropDowns.Clients
{
    public interface IClientDropDownItemViewModel : IDropDownItemViewModel
    {
        bool IsFocused { get; set; }
    }
}
