/*
 * What the start shortcut does: nothing, or stop the running timer and start a new one.
 */
namespace Weldeza.Shared.Models.Settings;

public enum StartShortcutMode
{
    DoNothing,
    StopRunningTimerAndStartNewOne
}
