/*
 * Records which setup features may be accessed.
 */
namespace Weldeza.Core.Desktop.UI.ViewModels.Controls
{
    internal record SetupFeaturePermissions(bool CanAccessFavorites, bool CanAccessTasks, bool CanAccessBillable);
}
