/*
 * Carries a user's server id, profile details, API token, week start, timezone and timestamps.
 */
using System;

namespace Weldeza.Shared.Models.DTO;

public record CreateUserDto(
    long ServerId,
    DateTimeOffset At,
    string FullName,
    Email Email,
    string ApiToken,
    DayOfWeek BeginningOfWeek,
    string ImageUrl,
    string Timezone,
    DateTimeOffset? AuthorizationUpdatedAt
);
