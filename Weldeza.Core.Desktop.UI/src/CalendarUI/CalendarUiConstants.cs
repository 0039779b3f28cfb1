/*
 * Integer size limits and a height factor shared by calendar UI blocks, thumbs and gap entries.
 */
namespace Weldeza.Core.Desktop.UI.CalendarUI
{
    public static class CalendarUiConstants
    {
        public const int BlockMinHeight = 8;
        public const int MaxThumbHeight = 5;
        public const int ThumbHeightFactor = 4;
        public const int MinGapTimeEntryHeight = 10;
    }
}
