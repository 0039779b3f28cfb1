using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using Weldeza.Shared;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Calendar;
using Weldeza.Shared.Models.Networking;
using Weldeza.Shared.Models.Networking.TimeEntriesSharing;
using Weldeza.Shared.Models.Settings;
using Weldeza.Shared.Models.Sync;
using Weldeza.Shared.Models.TimeEntriesSharing;

namespace Weldeza.Networking.Models
{
    // The entities as the API sends them; JSON names are the snake_case of the property names.

    internal class Client : INetworkingClient
    {
        /// <summary>
        /// Read with Json.Settings, which ignores JSON nulls, so a property that is absent or null
        /// keeps the initializer shown here. That is why the collections below start as empty
        /// arrays: a list that is missing or null reads as empty, never as null.
        /// </summary>
        public long Id { get; set; }
        public DateTimeOffset? ServerDeletedAt { get; set; }
        public DateTimeOffset At { get; set; }
        public string Name { get; set; }
        public long WorkspaceId { get; set; }
        public bool Archived { get; set; }
    }

    internal class Project : INetworkingProject
    {
        public long Id { get; set; }
        public DateTimeOffset? ServerDeletedAt { get; set; }
        public DateTimeOffset At { get; set; }
        public string Name { get; set; }
        public long WorkspaceId { get; set; }
        public long? ClientId { get; set; }
        public bool IsPrivate { get; set; }
        /// <summary>
        /// Absent or null in the JSON reads as true, not false, because of the initializer and the
        /// ignored nulls.
        /// </summary>
        public bool Active { get; set; } = true;
        public bool Pinned { get; set; }
        public string Color { get; set; }
        public bool? Billable { get; set; }
        public bool? Template { get; set; }
        public bool? AutoEstimates { get; set; }
        public long? EstimatedHours { get; set; }
        public double? Rate { get; set; }
        public string Currency { get; set; }
        public int? ActualHours { get; set; }
        public ProjectPermission[] Permissions { get; set; } = Array.Empty<ProjectPermission>();
    }

    internal class Tag : INetworkingTag
    {
        public long Id { get; set; }
        public DateTimeOffset? ServerDeletedAt { get; set; }
        public DateTimeOffset At { get; set; }
        public string Name { get; set; }
        public long WorkspaceId { get; set; }
    }

    internal class Task : INetworkingTask
    {
        public long Id { get; set; }
        public DateTimeOffset? ServerDeletedAt { get; set; }
        public DateTimeOffset At { get; set; }
        public string Name { get; set; }
        public long ProjectId { get; set; }
        public long WorkspaceId { get; set; }
        public long? UserId { get; set; }
        public long? EstimatedSeconds { get; set; }
        /// <summary>
        /// As with Project.Active, a task whose JSON lacks active reads as active.
        /// </summary>
        public bool Active { get; set; } = true;
        public long TrackedSeconds { get; set; }
    }

    internal class TimeEntry : INetworkingTimeEntry
    {
        public long Id { get; set; }
        public DateTimeOffset? ServerDeletedAt { get; set; }
        public DateTimeOffset At { get; set; }
        public long WorkspaceId { get; set; }
        public long? ProjectId { get; set; }
        public long? TaskId { get; set; }
        public bool Billable { get; set; }
        public DateTimeOffset Start { get; set; }
        public long? Duration { get; set; }
        public string Description { get; set; }
        public IEnumerable<long> TagIds { get; set; } = Array.Empty<long>();
        public long UserId { get; set; }
        /// <summary>
        /// Elements are interface-typed, and Json.InterfaceConverter reads each as
        /// SharedTimeEntryInvitee. A new interface-typed property needs its own entry in
        /// Json.concreteTypes, or reading it fails because an interface cannot be instantiated.
        /// </summary>
        public INetworkingSharedTimeEntryInvitee[] SharedWith { get; set; } = Array.Empty<INetworkingSharedTimeEntryInvitee>();
        public IEnumerable<long> SharedWithUserIds { get; set; } = Array.Empty<long>();
        public EventMetadata EventMetadata { get; set; }
    }

    internal class SharedTimeEntryInvitee : INetworkingSharedTimeEntryInvitee
    {
        public long UserServerId { get; set; }
        public string Name { get; set; }
    }

    internal class Organization : INetworkingOrganization
    {
        public long Id { get; set; }
        public DateTimeOffset? ServerDeletedAt { get; set; }
        public DateTimeOffset At { get; set; }
        public string Name { get; set; }
        public OrganizationPermission[] Permissions { get; set; } = Array.Empty<OrganizationPermission>();
    }

    internal class Workspace : INetworkingWorkspace
    {
        public long Id { get; set; }
        public DateTimeOffset? ServerDeletedAt { get; set; }
        public DateTimeOffset At { get; set; }
        public string Name { get; set; }
        public long OrganizationId { get; set; }
        public bool? ProjectsBillableByDefault { get; set; }
        public bool? ProjectsEnforceBillable { get; set; }
        public string LogoUrl { get; set; }
        public TimeEntryConstraints TimeEntryConstraints { get; set; }
        public bool? HideStartEndTimes { get; set; }
        public WorkspacePermission[] Permissions { get; set; } = Array.Empty<WorkspacePermission>();
    }

    internal class Favorite : INetworkingFavorite
    {
        public long Id { get; set; }
        public DateTimeOffset? ServerDeletedAt { get; set; }
        public DateTimeOffset At { get; set; }
        public long WorkspaceId { get; set; }
        public long? ProjectId { get; set; }
        public long? TaskId { get; set; }
        public string Description { get; set; }
        public bool IsBillable { get; set; }
        public bool IsPublic { get; set; }
        public IEnumerable<long> TagIds { get; set; } = Array.Empty<long>();
        public int Rank { get; set; }
        public FavoritePermission[] Permissions { get; set; } = Array.Empty<FavoritePermission>();
    }

    internal class SharedTimeEntryInvitation : INetworkingSharedTimeEntryInvitation
    {
        public long Id { get; set; }
        public DateTimeOffset? ServerDeletedAt { get; set; }
        public DateTimeOffset At { get; set; }
        public long WorkspaceId { get; set; }
        public long? ProjectId { get; set; }
        public long? TaskId { get; set; }
        public long SharedByUserServerId { get; set; }
        public string SharedByUserName { get; set; }
        public SharedTimeEntryInvitationStatus Status { get; set; }
        /// <summary>
        /// Read as SharedTimeEntry through the same interface table, and null when the JSON has
        /// none.
        /// </summary>
        public INetworkingSharedTimeEntry TimeEntry { get; set; }
    }

    internal class SharedTimeEntry : INetworkingSharedTimeEntry
    {
        public string Description { get; set; }
        public DateTimeOffset At { get; set; }
        public DateTimeOffset Start { get; set; }
        public long? Duration { get; set; }
        public bool IsBillable { get; set; }
        public long WorkspaceId { get; set; }
        public long? ProjectId { get; set; }
        public long? TaskId { get; set; }
        /// <summary>
        /// Snake_case turns this name into tags_ids, while TimeEntry, Favorite and Goal use
        /// tag_ids. Renaming the property changes the JSON key.
        /// </summary>
        public IEnumerable<long> TagsIds { get; set; } = Array.Empty<long>();
        public INetworkingSharedTimeEntryInvitee[] SharedWith { get; set; } = Array.Empty<INetworkingSharedTimeEntryInvitee>();
    }

    internal class Goal : INetworkingGoal
    {
        public long Id { get; set; }
        public DateTimeOffset? ServerDeletedAt { get; set; }
        public long WorkspaceId { get; set; }
        public IEnumerable<long> ProjectIds { get; set; } = Array.Empty<long>();
        public IEnumerable<long> TaskIds { get; set; } = Array.Empty<long>();
        public long UserId { get; set; }
        public string Name { get; set; }
        public Shared.Models.Goals.GoalIcon Icon { get; set; }
        public IEnumerable<long> TagIds { get; set; } = Array.Empty<long>();
        public bool? IsBillable { get; set; }
        public long TargetSeconds { get; set; }
        public Shared.Models.Goals.GoalComparison Comparison { get; set; }
        public Shared.Models.Goals.GoalRecurrence Recurrence { get; set; }
        public Shared.Models.Goals.GoalStatus Status { get; set; }
        public DateTimeOffset StartDate { get; set; }
        public DateTimeOffset? EndDate { get; set; }
        /// <summary>
        /// Defaults to true when the JSON omits it, like Project.Active.
        /// </summary>
        public bool IsActive { get; set; } = true;
        public int Streak { get; set; }
        public DateTimeOffset? LastNotifiedAt { get; set; }
        public DateTimeOffset? LastCompletedRecurrenceEndDate { get; set; }
        public long? CurrentRecurrenceTrackedSeconds { get; set; }
        public DateTimeOffset? CurrentRecurrenceStartDate { get; set; }
        public DateTimeOffset? CurrentRecurrenceEndDate { get; set; }
        public GoalPermission[] Permissions { get; set; } = Array.Empty<GoalPermission>();
    }

    internal class User : INetworkingUser
    {
        public long Id { get; set; }
        public DateTimeOffset At { get; set; }
        public string ApiToken { get; set; }
        public long? DefaultWorkspaceId { get; set; }
        /// <summary>
        /// Email travels as text: Json.TextValueConverter writes ToString() and reads through
        /// Email's Parse or From.
        /// </summary>
        public Email Email { get; set; }
        public string Fullname { get; set; }
        public DayOfWeek BeginningOfWeek { get; set; }
        public string Language { get; set; }
        public string ImageUrl { get; set; }
        public string Timezone { get; set; }
        public DateTimeOffset? AuthorizationUpdatedAt { get; set; }
    }

    internal class ProjectPin : INetworkingProjectPin
    {
        public long ProjectId { get; set; }
        public bool IsPinned { get; set; }
    }

    internal class UserAccount : INetworkingUserAccount
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public bool IsActive { get; set; }
    }

    internal class UserGroup : INetworkingUserGroup
    {
        public long Id { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Overrides the snake_case name, which would otherwise be workspaces_server_ids.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("workspaces")]
        public long[] WorkspacesServerIds { get; set; } = Array.Empty<long>();
        public INetworkingUserGroupUser[] Users { get; set; } = Array.Empty<INetworkingUserGroupUser>();
    }

    internal class UserGroupUser : INetworkingUserGroupUser
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public bool IsActive { get; set; }
    }

    internal class ExternalCalendarIntegration : IExternalCalendarIntegration
    {
        public long Id { get; set; }
        public string Email { get; set; }
        public string Provider { get; set; }
    }

    internal class ExternalCalendar : IExternalCalendar
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public bool Selected { get; set; }
        public long IntegrationId { get; set; }
    }

    internal class ExternalCalendarsPage : IExternalCalendarsPage
    {
        public List<IExternalCalendar> Calendars { get; set; } = new List<IExternalCalendar>();
        public string NextPageToken { get; set; }
    }

    internal class ExternalCalendarEvent : IExternalCalendarEvent
    {
        public long Id { get; set; }
        public long CalendarId { get; set; }
        public string HtmlLink { get; set; }
        public string Title { get; set; }
        public DateTimeOffset StartTime { get; set; }
        public DateTimeOffset EndTime { get; set; }
        public string BackgroundColor { get; set; }
        public string ForegroundColor { get; set; }
    }

    internal class ExternalCalendarEventsPage : IExternalCalendarEventsPage
    {
        public List<IExternalCalendarEvent> Events { get; set; } = new List<IExternalCalendarEvent>();
        public string NextPageToken { get; set; }
    }

    internal class FetchedCalendarsCount : IFetchedCalendars
    {
        public long FetchedCalendars { get; set; }
    }

    internal class FetchedEventsCount : IFetchedEvents
    {
        public long FetchedEvents { get; set; }
    }

    /// <summary>
    /// Built by Json from the pull JSON, and by ResponseBuilder.Build from a websocket message.
    /// These lists have no initializer, so a key the JSON leaves out reads as null rather than as
    /// an empty list.
    /// </summary>
    internal class PullResponse : ISyncPullResponse
    {
        public long ServerTime { get; set; }
        public ImmutableList<INetworkingClient> Clients { get; set; }
        public ImmutableList<INetworkingProject> Projects { get; set; }
        public ImmutableList<INetworkingTag> Tags { get; set; }
        public ImmutableList<INetworkingTask> Tasks { get; set; }
        public ImmutableList<INetworkingTimeEntry> TimeEntries { get; set; }
        public ImmutableList<INetworkingOrganization> Organizations { get; set; }
        public ImmutableList<INetworkingWorkspace> Workspaces { get; set; }
        public ImmutableList<INetworkingFavorite> Favorites { get; set; }
        public ImmutableList<INetworkingSharedTimeEntryInvitation> SharedTimeEntryInvitations { get; set; }
        public ImmutableList<INetworkingGoal> Goals { get; set; }
        public INetworkingUser User { get; set; }
        public INetworkingPreferences Preferences { get; set; }
    }

    /// <summary>
    /// Init-only, and the lists are immutable, so a push response does not change after it is
    /// created.
    /// </summary>
    internal class PushResponse : ISyncPushResponse
    {
        public ImmutableList<IEntityActionResult<INetworkingClient>> Clients { get; init; }
        public ImmutableList<IEntityActionResult<INetworkingProject>> Projects { get; init; }
        public ImmutableList<IEntityActionResult<INetworkingTag>> Tags { get; init; }
        public ImmutableList<IEntityActionResult<INetworkingTask>> Tasks { get; init; }
        public ImmutableList<IEntityActionResult<INetworkingFavorite>> Favorites { get; init; }
        public ImmutableList<IEntityActionResult<INetworkingTimeEntry>> TimeEntries { get; init; }
        public ImmutableList<IEntityActionResult<INetworkingWorkspace>> Workspaces { get; init; }
        public ImmutableList<IEntityActionResult<INetworkingSharedTimeEntryInvitation>> TimeEntryInvitations { get; init; }
        public ImmutableList<IEntityActionResult<INetworkingGoal>> Goals { get; init; }
        /// <summary>
        /// Only push responses carry project pins; PullResponse has no such list.
        /// </summary>
        public ImmutableList<IEntityActionResult<INetworkingProjectPin>> ProjectPins { get; init; }
        public IActionResult<INetworkingUser> User { get; init; }
        public IActionResult<INetworkingPreferences> Preferences { get; init; }
    }
}
