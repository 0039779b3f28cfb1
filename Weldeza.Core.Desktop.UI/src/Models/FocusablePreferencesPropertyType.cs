/*
 * Preference fields that can get focus: reminder times, proxy host and global hotkeys.
 */
namespace Weldeza.Core.Desktop.UI.Models
{
    public enum FocusablePreferencesPropertyType
    {
        ReminderFromTime,
        ReminderToTime,
        ProxyHost,
        StopContinueGlobalHotKey,
        ShowHideGlobalHotKey,
        StopStartGlobalHotKey,
    }
}
