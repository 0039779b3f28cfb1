/*
 * User account from the server: API token, optional default workspace, email, name, week start,
 * language, image and timezone.
 */
using System;

namespace Weldeza.Shared.Models.Networking
{
    public interface INetworkingUser : IIdentifiable, ILastChangedDatable
    {
        string ApiToken { get; }
        long? DefaultWorkspaceId { get; }
        Email Email { get; }
        string Fullname { get; }
        DayOfWeek BeginningOfWeek { get; }
        string Language { get; }
        string ImageUrl { get; }
        string Timezone { get; }

        /// <summary>
        /// This is the only user member with a setter, so it can be changed after the user is read.
        /// </summary>
        DateTimeOffset? AuthorizationUpdatedAt { get; set; }
    }
}
