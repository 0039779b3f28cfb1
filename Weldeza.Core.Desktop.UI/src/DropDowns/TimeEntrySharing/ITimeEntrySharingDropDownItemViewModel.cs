namespace Weldeza.Core.Desktop.UI.DropDowns.TimeEntrySharing;

/// <summary>
/// A row of the sharing drop-down (a user or a group) that can be focused and toggled.
/// </summary>
public interface ITimeEntrySharingDropDownItemViewModel : ITogglableDropDownItemViewModel
{
}
