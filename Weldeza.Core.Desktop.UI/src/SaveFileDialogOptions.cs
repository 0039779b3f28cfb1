namespace Weldeza.Core.Desktop.UI
{
    /// <summary>
    /// What the save-file dialog opens with: the proposed file name and the file type filter.
    /// </summary>
    public record SaveFileDialogOptions(string FileName, string Filter);
}
