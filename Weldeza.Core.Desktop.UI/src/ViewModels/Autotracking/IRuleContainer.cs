/*
 * Exposes a settable autotracking rule so holders can read or replace it.
 */
using Weldeza.Shared.Models.Autotracking;

namespace Weldeza.Core.Desktop.UI.ViewModels.Autotracking
{
    public interface IRuleContainer
    {
        AutotrackingRule Rule { get; set; }
    }
}
