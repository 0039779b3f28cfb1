/*
 * Gives a tab its header text and whether it is hidden.
 */
namespace Weldeza.Core.Desktop.UI.ViewModels.Base
{
    public interface ITabViewModel
    {
        string Header { get; }

        bool IsHidden { get; }
    }
}
