namespace Weldeza.Shared.Models
{
    /// <summary>
    /// Pages of the web app the desktop app links to.
    /// </summary>
    public enum WebAppDestination
    {
        Account,
        CalendarSettings,
        Projects,
        Reports,
        Timer
    }
}
