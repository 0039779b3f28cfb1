/*
 * Lists the two actions a rule editor reports: save, remove.
 */
namespace Weldeza.Core.Desktop.UI.ViewModels.Autotracking
{
    public enum AutotrackingRuleEditorAction
    {
        Save,
        Remove
    }
}
