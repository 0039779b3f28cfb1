/*
 * Carries a titled event's start and end times and file name.
 */
#nullable enable
using System;

namespace Weldeza.Shared.Models.DTO;

public record CreateTimelineEventDto(
    DateTimeOffset StartTime,
    DateTimeOffset EndTime,
    string Title,
    string Filename
);
