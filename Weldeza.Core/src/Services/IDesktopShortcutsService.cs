/*
 * Creates one desktop shortcut from a DesktopShortcut model.
 */
using Weldeza.Shared.Models.DesktopShortcuts;

namespace Weldeza.Core.Services
{
    public interface IDesktopShortcutsService
    {
        void CreateShortcut(DesktopShortcut shortcut);
    }
}
