namespace Weldeza.Core.Desktop.UI.TimeEntryGrouping
{
    /// <summary>
    /// Kind of banner shown above the time entries list.
    /// </summary>
    public enum AlertBannerType
    {
        UnsyncedTimeEntriesWarning
    }
}
