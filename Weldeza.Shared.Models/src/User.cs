/*
 * Holds a user's profile, credentials and sync state as values fixed at construction. The
 * constructor checks the email and full name before copying each argument into its matching
 * property, and only AuthorizationUpdatedAt can be changed afterwards.
 */
using System;

namespace Weldeza.Shared.Models
{
    public class User
    {
        public long Id { get; }

        public long? ServerId { get; }

        public DateTimeOffset At { get; }

        public string FullName { get; }

        public Email Email { get; }

        public string ApiToken { get; }

        public long? DefaultWorkspaceId { get; }

        public DayOfWeek BeginningOfWeek { get; }

        public string ImageUrl { get; }

        public string Timezone { get; }

        /// <summary>
        /// The only settable property, so the authorization time can be refreshed on an existing
        /// user without rebuilding it.
        /// </summary>
        public DateTimeOffset? AuthorizationUpdatedAt { get; set; }

        public SyncStatus SyncStatus { get; }

        public string LastSyncErrorMessage { get; }

        public User(
            long id,
            long? serverId,
            DateTimeOffset at,
            string fullName,
            Email email,
            string apiToken,
            long? defaultWorkspaceId,
            DayOfWeek beginningOfWeek,
            string imageUrl,
            string timezone,
            SyncStatus syncStatus,
            string lastSyncErrorMessage,
            DateTimeOffset? authorizationUpdatedAt)
        {
            // Both checks come ahead of any assignment, and they report the property names Email
            // and FullName rather than the parameter names.
            Ensure.Argument.IsValidEmail(email, nameof(Email));

            Ensure.Argument.IsNotNullOrWhiteSpaceString(fullName, nameof(FullName));

            Id = id;
            ServerId = serverId;
            At = at;

            FullName = fullName;
            Email = email;
            ApiToken = apiToken;

            DefaultWorkspaceId = defaultWorkspaceId;
            BeginningOfWeek = beginningOfWeek;
            ImageUrl = imageUrl;
            Timezone = timezone;

            SyncStatus = syncStatus;
            LastSyncErrorMessage = lastSyncErrorMessage;
            AuthorizationUpdatedAt = authorizationUpdatedAt;
        }
    }
}
