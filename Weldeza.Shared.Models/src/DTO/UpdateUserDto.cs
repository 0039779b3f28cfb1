/*
 * Positional record bundling the user settings for an update, with a timestamp and an optional
 * authorization time. Instances compare by value.
 */
using System;

namespace Weldeza.Shared.Models.DTO
{
    public record UpdateUserDto(
        DateTimeOffset At,
        string FullName,
        Email Email,
        string ApiToken,
        DayOfWeek BeginningOfWeek,
        long? DefaultWorkspaceServerId,
        string ImageUrl,
        string Timezone,
        DateTimeOffset? AuthorizationUpdatedAt);
}
