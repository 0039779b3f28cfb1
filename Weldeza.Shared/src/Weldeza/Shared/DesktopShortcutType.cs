namespace Weldeza.Shared
{
    public enum DesktopShortcutType
    {
        EmptyTimeEntry,
        ContinueLatestTimeEntry,
        StopTimeEntry,
        Session
    }
}
