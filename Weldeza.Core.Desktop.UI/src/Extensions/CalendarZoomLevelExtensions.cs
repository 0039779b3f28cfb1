/*
 * Turns a calendar zoom level into timeline layout figures: how many rows a day has, how many
 * minutes one row spans, and how tall a row and an hour are. It also steps the level in or out.
 * The three conversions throw NotSupportedException for any value other than Hour, HalfOfHour or
 * QuarterOfHour. ToHourHeight builds on ToTimelineItemHeight.
 */
using System;
using Weldeza.Shared.Models.Settings;

namespace Weldeza.Core.Desktop.UI.Extensions;

public static class CalendarZoomLevelExtensions
{
    private const int hoursInDay = 24;
    private const int minutesInHour = 60;
    private const int defaultTimelineItemHeight = 30;
        
        
    /// <summary>
    /// Rows per day, found from 24 times the rows per hour: 24, 48 or 96.
    /// </summary>
    public static int ToTimelineItemsCount(this CalendarZoomLevel zoomLevel) =>
        zoomLevel switch
        {
            CalendarZoomLevel.Hour => hoursInDay,
            CalendarZoomLevel.HalfOfHour => hoursInDay * 2,
            CalendarZoomLevel.QuarterOfHour => hoursInDay * 4,
            _ => throw new NotSupportedException()
        };

    /// <summary>
    /// Minutes per row: 60, 30 or 15. HalfOfHour reuses the height constant, which is also 30.
    /// </summary>
    public static int ToMinutesPerTimelineItem(this CalendarZoomLevel zoomLevel) =>
        zoomLevel switch
        {
            CalendarZoomLevel.Hour => minutesInHour,
            CalendarZoomLevel.HalfOfHour => defaultTimelineItemHeight,
            CalendarZoomLevel.QuarterOfHour => minutesInHour / 4,
            _ => throw new NotSupportedException()
        };

    /// <summary>
    /// Row height is 30 at Hour and 60 at both finer levels.
    /// </summary>
    public static int ToTimelineItemHeight(this CalendarZoomLevel zoomLevel) =>
        zoomLevel switch
        {
            CalendarZoomLevel.Hour => defaultTimelineItemHeight,
            CalendarZoomLevel.HalfOfHour => minutesInHour,
            CalendarZoomLevel.QuarterOfHour => minutesInHour,
            _ => throw new NotSupportedException()
        };

    /// <summary>
    /// Hour height is the row height times the rows per hour, so Hour gives 30, HalfOfHour gives 60
    /// × 2 = 120, and QuarterOfHour gives 60 × 4 = 240.
    /// </summary>
    public static double ToHourHeight(this CalendarZoomLevel zoomLevel)
    {
        var timelineItemHeight = zoomLevel.ToTimelineItemHeight();
        return zoomLevel switch
        {
            CalendarZoomLevel.Hour => timelineItemHeight,
            CalendarZoomLevel.HalfOfHour => timelineItemHeight * 2,
            CalendarZoomLevel.QuarterOfHour => timelineItemHeight * 4,
            _ => throw new NotSupportedException()
        };
    }
    
    /// <summary>
    /// Steps Hour to HalfOfHour to QuarterOfHour. QuarterOfHour and any unlisted value give
    /// QuarterOfHour, so zooming in stops there.
    /// </summary>
    public static CalendarZoomLevel ZoomIn(this CalendarZoomLevel zoomLevel)
        => zoomLevel switch
            {
                CalendarZoomLevel.Hour => CalendarZoomLevel.HalfOfHour,
                CalendarZoomLevel.HalfOfHour => CalendarZoomLevel.QuarterOfHour,
                _ => CalendarZoomLevel.QuarterOfHour
            };
    
    /// <summary>
    /// Mirror of ZoomIn. It steps back toward Hour, and Hour and any unlisted value stay at Hour.
    /// </summary>
    public static CalendarZoomLevel ZoomOut(this CalendarZoomLevel zoomLevel)
        => zoomLevel switch
        {
            CalendarZoomLevel.QuarterOfHour => CalendarZoomLevel.HalfOfHour,
            CalendarZoomLevel.HalfOfHour => CalendarZoomLevel.Hour,
            _ => CalendarZoomLevel.Hour,
        };
}
