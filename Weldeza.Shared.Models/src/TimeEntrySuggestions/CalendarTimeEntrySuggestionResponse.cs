/*
 * Describes a suggested calendar event: its title, start, duration and whether it was accepted.
 */
using System;

namespace Weldeza.Shared.Models.TimeEntrySuggestions;

public record CalendarTimeEntrySuggestionResponse(string Title, DateTimeOffset StartTime, long Duration, bool Accepted);
