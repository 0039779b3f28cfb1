/*
 * Drop-down item contract adding an optional toggle command, checked state and focus.
 */
using Weldeza.Core.Desktop.UI.DropDowns.Shared;

namespace Weldeza.Core.Desktop.UI.DropDowns;

public interface ITogglableDropDownItemViewModel : IDropDownItemViewModel
{
    RelayCommand? Toggle => null;

    bool IsChecked => false;

    bool IsFocused { get; set; }
}
