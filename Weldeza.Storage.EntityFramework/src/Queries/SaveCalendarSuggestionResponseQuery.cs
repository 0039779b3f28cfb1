/*
 * Records how a calendar-based time-entry suggestion was answered by storing its title, start
 * time, duration and whether it was accepted as a new row. It returns Unit because the caller gets
 * no value back.
 */
using System;
using System.Reactive;
using Weldeza.Storage.EntityFramework.Entities.TimeEntrySuggestions;

namespace Weldeza.Storage.EntityFramework.Queries;

internal class SaveCalendarSuggestionResponseQuery : DbQuery<Unit>
{
    private readonly bool isAccepted;
    private readonly string title;
    private readonly DateTimeOffset startTime;
    private readonly long duration;

    public SaveCalendarSuggestionResponseQuery(DbQueryContext context, string title, DateTimeOffset startTime, long duration, bool isAccepted)
        : base(context)
    {
        this.title = title;
        this.startTime = startTime;
        this.duration = duration;
        this.isAccepted = isAccepted;
    }

    protected override Unit ExecuteQuery()
    {
        using var db = CreateDbContext();

        // Each call adds a fresh row and nothing checks for an earlier response to the same
        // suggestion, so repeated calls store duplicates.
        var response = new CalendarTimeEntrySuggestionResponse
        {
            Title = title,
            StartTime = startTime,
            Duration = duration,
            Accepted = isAccepted
        };

        db.CalendarTimeEntrySuggestionResponses.Add(response);
        db.SaveChanges();

        return Unit.Default;
    }
}
