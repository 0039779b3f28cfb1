namespace Weldeza.Core.Desktop.UI.DropDowns.Tags;

/// <summary>
/// A row of the tags drop-down that can be focused and toggled.
/// </summary>
public interface ITagDropDownItemViewModel : ITogglableDropDownItemViewModel
{
}
