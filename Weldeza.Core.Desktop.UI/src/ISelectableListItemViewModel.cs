/*
 * A list item whose selected state can be read and changed.
 */
namespace Weldeza.Core.Desktop.UI
{
    public interface ISelectableListItemViewModel
    {
        bool IsSelected { get; set; }
    }
}
