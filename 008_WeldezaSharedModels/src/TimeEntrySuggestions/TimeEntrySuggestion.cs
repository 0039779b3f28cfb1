namespace Weldeza.Shared.Models.TimeEntrySuggestions;

/// <summary>
/// Source is get-only with no setter here, so subclasses fix it through the base constructor.
/// </summary>
public abstract class TimeEntrySuggestion : TimeEntry
{
    public TimeEntrySuggestionSource Source { get; }
}
