/*
 * Data for one timeline row: its height and the time label shown.
 */
namespace Weldeza.Core.Desktop.UI.CalendarUI
{
    public record TimelineItemViewModel(double Height, string TimeMark);
}
