using System;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;

#nullable disable

namespace Weldeza.Storage.EntityFramework.Migrations
{
    [DbContext(typeof(WeldezaDatabase))]
    [Migration("20210405060020_InitialMigration")]
    public partial class InitialMigration : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {

            // Key and value rows. Key is nullable and has no unique index, so the schema allows
            // several rows with the same Key.
            migrationBuilder.CreateTable(
                name: "AppData",
                columns: table => new
                {
                    Id = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Key = table.Column<string>(type: "TEXT", nullable: true),
                    Value = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AppData", x => x.Id);
                });

            // Has no foreign keys, so no delete elsewhere in the store removes these rows.
            migrationBuilder.CreateTable(
                name: "CalendarTimeEntrySuggestionResponses",
                columns: table => new
                {
                    Id = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Accepted = table.Column<bool>(type: "INTEGER", nullable: false),
                    Title = table.Column<string>(type: "TEXT", nullable: true),
                    StartTime = table.Column<long>(type: "INTEGER", nullable: false),
                    Duration = table.Column<long>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CalendarTimeEntrySuggestionResponses", x => x.Id);
                });

            // The principal of ExternalCalendars, so it is created first. Deleting an integration
            // removes its calendars and, through them, their events.
            migrationBuilder.CreateTable(
                name: "ExternalCalendarIntegrations",
                columns: table => new
                {
                    Id = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Email = table.Column<string>(type: "TEXT", nullable: true),
                    Provider = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ExternalCalendarIntegrations", x => x.Id);
                });

            // Created before Workspaces, whose OrganizationId points here. ServerId is nullable,
            // and the unique index on it further down lets many rows hold null while two rows can
            // never share the same server id.
            migrationBuilder.CreateTable(
                name: "Organizations",
                columns: table => new
                {
                    Id = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    ServerId = table.Column<long>(type: "INTEGER", nullable: true),
                    Name = table.Column<string>(type: "TEXT", nullable: true),
                    IsInaccessible = table.Column<bool>(type: "INTEGER", nullable: false),
                    At = table.Column<long>(type: "INTEGER", nullable: false),
                    IsDeleted = table.Column<bool>(type: "INTEGER", nullable: false),
                    ServerDeletedAt = table.Column<DateTimeOffset>(type: "TEXT", nullable: true),
                    SyncStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    LastSyncErrorMessage = table.Column<string>(type: "TEXT", nullable: true),
                    Permissions = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Organizations", x => x.Id);
                });

            // Almost every setting is stored three times: the value, a Backup of it and a
            // per-field SyncStatus, alongside the row-wide SyncStatus at the end. Most columns are
            // NOT NULL with no default, so an insert must supply each of them. DefaultProjectId
            // and DefaultTaskId are plain integers with no foreign key, so deleting a project or
            // task leaves them unchanged. AutotrackingRulesSyncStatus has no value or Backup
            // column beside it.
            migrationBuilder.CreateTable(
                name: "Preferences",
                columns: table => new
                {
                    Id = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    TimeOfDayFormat = table.Column<string>(type: "TEXT", nullable: false),
                    TimeOfDayFormatBackup = table.Column<string>(type: "TEXT", nullable: false),
                    TimeOfDayFormatSyncStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    DateFormat = table.Column<string>(type: "TEXT", nullable: false),
                    DateFormatBackup = table.Column<string>(type: "TEXT", nullable: false),
                    DateFormatSyncStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    DurationFormat = table.Column<int>(type: "INTEGER", nullable: false),
                    DurationFormatBackup = table.Column<int>(type: "INTEGER", nullable: false),
                    DurationFormatSyncStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    CollapseTimeEntries = table.Column<bool>(type: "INTEGER", nullable: false),
                    CollapseTimeEntriesBackup = table.Column<bool>(type: "INTEGER", nullable: false),
                    CollapseTimeEntriesSyncStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    RecordTimeline = table.Column<bool>(type: "INTEGER", nullable: false),
                    RecordTimelineBackup = table.Column<bool>(type: "INTEGER", nullable: false),
                    RecordTimelineSyncStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    ModifyOnStartTimeChange = table.Column<int>(type: "INTEGER", nullable: false),
                    ModifyOnStartTimeChangeBackup = table.Column<int>(type: "INTEGER", nullable: false),
                    ModifyOnStartTimeChangeSyncStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    TimeEntryStartStopInputMode = table.Column<int>(type: "INTEGER", nullable: false),
                    TimeEntryStartStopInputModeBackup = table.Column<int>(type: "INTEGER", nullable: false),
                    TimeEntryStartStopInputModeSyncStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    StopEntryOnShutdown = table.Column<bool>(type: "INTEGER", nullable: false),
                    StopEntryOnShutdownBackup = table.Column<bool>(type: "INTEGER", nullable: false),
                    StopEntryOnShutdownSyncStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    KeepWindowOnTop = table.Column<bool>(type: "INTEGER", nullable: false),
                    KeepWindowOnTopBackup = table.Column<bool>(type: "INTEGER", nullable: false),
                    KeepWindowOnTopSyncStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    RunAppOnStartup = table.Column<bool>(type: "INTEGER", nullable: false),
                    RunAppOnStartupBackup = table.Column<bool>(type: "INTEGER", nullable: false),
                    RunAppOnStartupSyncStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    ShowEventsInCalendar = table.Column<bool>(type: "INTEGER", nullable: false),
                    ShowEventsInCalendarBackup = table.Column<bool>(type: "INTEGER", nullable: false),
                    ShowEventsInCalendarSyncStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    Theme = table.Column<int>(type: "INTEGER", nullable: false),
                    ThemeBackup = table.Column<int>(type: "INTEGER", nullable: false),
                    ThemeSyncStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    CalendarZoomLevel = table.Column<int>(type: "INTEGER", nullable: false),
                    CalendarZoomLevelBackup = table.Column<int>(type: "INTEGER", nullable: false),
                    CalendarZoomLevelSyncStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    DefaultProjectId = table.Column<long>(type: "INTEGER", nullable: true),
                    DefaultProjectIdBackup = table.Column<long>(type: "INTEGER", nullable: true),
                    DefaultProjectIdSyncStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    DefaultTaskId = table.Column<long>(type: "INTEGER", nullable: true),
                    DefaultTaskIdBackup = table.Column<long>(type: "INTEGER", nullable: true),
                    DefaultTaskIdSyncStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    UseMiniTimer = table.Column<bool>(type: "INTEGER", nullable: false),
                    UseMiniTimerBackup = table.Column<bool>(type: "INTEGER", nullable: false),
                    UseMiniTimerSyncStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    AutotrackingEnabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    AutotrackingEnabledBackup = table.Column<bool>(type: "INTEGER", nullable: false),
                    AutotrackingEnabledSyncStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    CalendarSnapInitialLocation = table.Column<int>(type: "INTEGER", nullable: false),
                    CalendarSnapInitialLocationBackup = table.Column<int>(type: "INTEGER", nullable: false),
                    CalendarSnapInitialLocationSyncStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    CalendarSnapDuration = table.Column<int>(type: "INTEGER", nullable: false),
                    CalendarSnapDurationBackup = table.Column<int>(type: "INTEGER", nullable: false),
                    CalendarSnapDurationSyncStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    StartShortcutMode = table.Column<int>(type: "INTEGER", nullable: false),
                    StartShortcutModeBackup = table.Column<int>(type: "INTEGER", nullable: false),
                    StartShortcutModeSyncStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    ProjectShortcutEnabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    ProjectShortcutEnabledBackup = table.Column<bool>(type: "INTEGER", nullable: false),
                    ProjectShortcutEnabledSyncStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    TagsShortcutEnabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    TagsShortcutEnabledBackup = table.Column<bool>(type: "INTEGER", nullable: false),
                    TagsShortcutEnabledSyncStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    SharingShortcutEnabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    SharingShortcutEnabledBackup = table.Column<bool>(type: "INTEGER", nullable: false),
                    SharingShortcutEnabledSyncStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    TimeEntryDisplayMode = table.Column<int>(type: "INTEGER", nullable: false),
                    TimeEntryDisplayModeBackup = table.Column<int>(type: "INTEGER", nullable: false),
                    TimeEntryDisplayModeSyncStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    TimeEntryGhostSuggestionsEnabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    TimeEntryGhostSuggestionsEnabledBackup = table.Column<bool>(type: "INTEGER", nullable: false),
                    TimeEntryGhostSuggestionsEnabledSyncStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    IsSummaryTotalViewVisible = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsSummaryTotalViewVisibleBackup = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsSummaryTotalViewVisibleSyncStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    SummaryTotalMode = table.Column<int>(type: "INTEGER", nullable: false),
                    SummaryTotalModeBackup = table.Column<int>(type: "INTEGER", nullable: false),
                    SummaryTotalModeSyncStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    ReminderEnabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    ReminderEnabledBackup = table.Column<bool>(type: "INTEGER", nullable: false),
                    ReminderEnabledSyncStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    ReminderIntervalInMinutes = table.Column<int>(type: "INTEGER", nullable: false),
                    ReminderIntervalInMinutesBackup = table.Column<int>(type: "INTEGER", nullable: false),
                    ReminderIntervalInMinutesSyncStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    ReminderPeriod = table.Column<string>(type: "TEXT", nullable: true),
                    ReminderPeriodBackup = table.Column<string>(type: "TEXT", nullable: true),
                    ReminderPeriodSyncStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    ReminderDays = table.Column<string>(type: "TEXT", nullable: true),
                    ReminderDaysBackup = table.Column<string>(type: "TEXT", nullable: true),
                    ReminderDaysSyncStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    IdleDetectionEnabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    IdleDetectionEnabledBackup = table.Column<bool>(type: "INTEGER", nullable: false),
                    IdleDetectionEnabledSyncStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    IdleDetectionIntervalInMinutes = table.Column<int>(type: "INTEGER", nullable: false),
                    IdleDetectionIntervalInMinutesBackup = table.Column<int>(type: "INTEGER", nullable: false),
                    IdleDetectionIntervalInMinutesSyncStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    StopContinueKeyboardShortcut = table.Column<string>(type: "TEXT", nullable: false),
                    StopContinueKeyboardShortcutBackup = table.Column<string>(type: "TEXT", nullable: false),
                    StopContinueKeyboardShortcutSyncStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    StopStartKeyboardShortcut = table.Column<string>(type: "TEXT", nullable: false),
                    StopStartKeyboardShortcutBackup = table.Column<string>(type: "TEXT", nullable: false),
                    StopStartKeyboardShortcutSyncStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    ShowHideWeldezaKeyboardShortcut = table.Column<string>(type: "TEXT", nullable: false),
                    ShowHideWeldezaKeyboardShortcutBackup = table.Column<string>(type: "TEXT", nullable: false),
                    ShowHideWeldezaKeyboardShortcutSyncStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    ActivityTimelineSyncEvents = table.Column<bool>(type: "INTEGER", nullable: false),
                    ActivityTimelineSyncEventsBackup = table.Column<bool>(type: "INTEGER", nullable: false),
                    ActivityTimelineSyncEventsSyncStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    ActivityTimelineGroupingMethod = table.Column<int>(type: "INTEGER", nullable: false),
                    ActivityTimelineGroupingMethodBackup = table.Column<int>(type: "INTEGER", nullable: false),
                    ActivityTimelineGroupingMethodSyncStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    ActivityTimelineGroupingInterval = table.Column<int>(type: "INTEGER", nullable: false),
                    ActivityTimelineGroupingIntervalBackup = table.Column<int>(type: "INTEGER", nullable: false),
                    ActivityTimelineGroupingIntervalSyncStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    PomodoroEnabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    PomodoroEnabledBackup = table.Column<bool>(type: "INTEGER", nullable: false),
                    PomodoroEnabledSyncStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    PomodoroFocusIntervalInMinutes = table.Column<int>(type: "INTEGER", nullable: false),
                    PomodoroFocusIntervalInMinutesBackup = table.Column<int>(type: "INTEGER", nullable: false),
                    PomodoroFocusIntervalInMinutesSyncStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    PomodoroBreakIntervalInMinutes = table.Column<int>(type: "INTEGER", nullable: false),
                    PomodoroBreakIntervalInMinutesBackup = table.Column<int>(type: "INTEGER", nullable: false),
                    PomodoroBreakIntervalInMinutesSyncStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    PomodoroCountdownTimer = table.Column<bool>(type: "INTEGER", nullable: false),
                    PomodoroCountdownTimerBackup = table.Column<bool>(type: "INTEGER", nullable: false),
                    PomodoroCountdownTimerSyncStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    PomodoroTrackBreaksAsTimeEntries = table.Column<bool>(type: "INTEGER", nullable: false),
                    PomodoroTrackBreaksAsTimeEntriesBackup = table.Column<bool>(type: "INTEGER", nullable: false),
                    PomodoroTrackBreaksAsTimeEntriesSyncStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    PomodoroAutoStartFocus = table.Column<bool>(type: "INTEGER", nullable: false),
                    PomodoroAutoStartFocusBackup = table.Column<bool>(type: "INTEGER", nullable: false),
                    PomodoroAutoStartFocusSyncStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    PomodoroAutoStartBreak = table.Column<bool>(type: "INTEGER", nullable: false),
                    PomodoroAutoStartBreakBackup = table.Column<bool>(type: "INTEGER", nullable: false),
                    PomodoroAutoStartBreakSyncStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    PomodoroShowNotifications = table.Column<bool>(type: "INTEGER", nullable: false),
                    PomodoroShowNotificationsBackup = table.Column<bool>(type: "INTEGER", nullable: false),
                    PomodoroShowNotificationsSyncStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    PomodoroFocusSound = table.Column<string>(type: "TEXT", nullable: true),
                    PomodoroFocusSoundBackup = table.Column<string>(type: "TEXT", nullable: true),
                    PomodoroFocusSoundSyncStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    PomodoroGlobalSoundEnabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    PomodoroGlobalSoundEnabledBackup = table.Column<bool>(type: "INTEGER", nullable: false),
                    PomodoroGlobalSoundEnabledSyncStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    IsGoalsViewVisible = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsGoalsViewVisibleBackup = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsGoalsViewVisibleSyncStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    AutoTrackerDelayEnabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    AutoTrackerDelayEnabledBackup = table.Column<bool>(type: "INTEGER", nullable: false),
                    AutoTrackerDelayEnabledSyncStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    AutoTrackerDelay = table.Column<long>(type: "INTEGER", nullable: false),
                    AutoTrackerDelayBackup = table.Column<long>(type: "INTEGER", nullable: false),
                    AutoTrackerDelaySyncStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    AutoTrackerStopOnNoRuleMatchEnabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    AutoTrackerStopOnNoRuleMatchEnabledBackup = table.Column<bool>(type: "INTEGER", nullable: false),
                    AutoTrackerStopOnNoRuleMatchEnabledSyncStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    ShownNativeWeldeza20AwarenessNudge = table.Column<bool>(type: "INTEGER", nullable: false),
                    ShownNativeWeldeza20AwarenessNudgeBackup = table.Column<bool>(type: "INTEGER", nullable: false),
                    ShownNativeWeldeza20AwarenessNudgeSyncStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    AutotrackingRulesSyncStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    SyncStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    LastSyncErrorMessage = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Preferences", x => x.Id);
                });

            // Has no foreign keys, and the schema does not require EndTime to be at or after
            // StartTime.
            migrationBuilder.CreateTable(
                name: "TimelineEvents",
                columns: table => new
                {
                    Id = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    StartTime = table.Column<long>(type: "INTEGER", nullable: false),
                    EndTime = table.Column<long>(type: "INTEGER", nullable: false),
                    Title = table.Column<string>(type: "TEXT", nullable: true),
                    Filename = table.Column<string>(type: "TEXT", nullable: true),
                    Idle = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_TimelineEvents", x => x.Id);
                });

            // Has no foreign keys, so these rows are independent of every other table.
            // RetryAttempts is required, so each insert must set a count.
            migrationBuilder.CreateTable(
                name: "UnsentPostHogMessages",
                columns: table => new
                {
                    Id = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Name = table.Column<string>(type: "TEXT", nullable: true),
                    TimeStamp = table.Column<long>(type: "INTEGER", nullable: false),
                    Properties = table.Column<string>(type: "TEXT", nullable: true),
                    RetryAttempts = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_UnsentPostHogMessages", x => x.Id);
                });

            // There is no surrogate Id: the pair of UserServerId and Flow is the key. Each user
            // has at most one row per flow, and inserting a second row for the same pair fails
            // instead of adding a row.
            migrationBuilder.CreateTable(
                name: "UserOnboarding",
                columns: table => new
                {
                    UserServerId = table.Column<long>(type: "INTEGER", nullable: false),
                    Flow = table.Column<int>(type: "INTEGER", nullable: false),
                    LastFinishedStep = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_UserOnboarding", x => new { x.UserServerId, x.Flow });
                });

            // Needs ExternalCalendarIntegrations, which is created above. IntegrationId is
            // required, so every calendar belongs to exactly one integration.
            migrationBuilder.CreateTable(
                name: "ExternalCalendars",
                columns: table => new
                {
                    Id = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Name = table.Column<string>(type: "TEXT", nullable: true),
                    Selected = table.Column<bool>(type: "INTEGER", nullable: false),
                    IntegrationId = table.Column<long>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ExternalCalendars", x => x.Id);
                    // Deleting an integration deletes its calendars.
                    table.ForeignKey(
                        name: "FK_ExternalCalendars_ExternalCalendarIntegrations_IntegrationId",
                        column: x => x.IntegrationId,
                        principalTable: "ExternalCalendarIntegrations",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Created after Organizations and before every table that points at a workspace.
            // ServerId is nullable and gets a unique index below.
            migrationBuilder.CreateTable(
                name: "Workspaces",
                columns: table => new
                {
                    Id = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Name = table.Column<string>(type: "TEXT", nullable: true),
                    ServerId = table.Column<long>(type: "INTEGER", nullable: true),
                    At = table.Column<long>(type: "INTEGER", nullable: false),
                    LogoUrl = table.Column<string>(type: "TEXT", nullable: true),
                    ProjectsBillableByDefault = table.Column<bool>(type: "INTEGER", nullable: false),
                    ProjectsEnforceBillable = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsProjectRequired = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsTaskRequired = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsTagRequired = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsDescriptionRequired = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsInaccessible = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsDeleted = table.Column<bool>(type: "INTEGER", nullable: false),
                    ServerDeletedAt = table.Column<DateTimeOffset>(type: "TEXT", nullable: true),
                    HideStartEndTimes = table.Column<bool>(type: "INTEGER", nullable: false),
                    OrganizationId = table.Column<long>(type: "INTEGER", nullable: true),
                    SyncStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    LastSyncErrorMessage = table.Column<string>(type: "TEXT", nullable: true),
                    Permissions = table.Column<string>(type: "TEXT", nullable: true),
                    Features = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Workspaces", x => x.Id);
                    // Deleting an organization keeps its workspaces and clears their
                    // OrganizationId, which is why that column is nullable.
                    table.ForeignKey(
                        name: "FK_Workspaces_Organizations_OrganizationId",
                        column: x => x.OrganizationId,
                        principalTable: "Organizations",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                });

            migrationBuilder.CreateTable(
                name: "ExternalCalendarEvents",
                columns: table => new
                {
                    Id = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Title = table.Column<string>(type: "TEXT", nullable: true),
                    HtmlLink = table.Column<string>(type: "TEXT", nullable: true),
                    BackgroundColor = table.Column<string>(type: "TEXT", nullable: true),
                    ForegroundColor = table.Column<string>(type: "TEXT", nullable: true),
                    StartTime = table.Column<long>(type: "INTEGER", nullable: false),
                    EndTime = table.Column<long>(type: "INTEGER", nullable: false),
                    CalendarId = table.Column<long>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ExternalCalendarEvents", x => x.Id);
                    // Deleting a calendar deletes its events, so removing an integration clears
                    // both its calendars and their events in one chain.
                    table.ForeignKey(
                        name: "FK_ExternalCalendarEvents_ExternalCalendars_CalendarId",
                        column: x => x.CalendarId,
                        principalTable: "ExternalCalendars",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Must come before Projects, whose ClientId points here.
            migrationBuilder.CreateTable(
                name: "Clients",
                columns: table => new
                {
                    Id = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    ServerId = table.Column<long>(type: "INTEGER", nullable: true),
                    At = table.Column<long>(type: "INTEGER", nullable: false),
                    Name = table.Column<string>(type: "TEXT", nullable: true),
                    WorkspaceId = table.Column<long>(type: "INTEGER", nullable: false),
                    IsArchived = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsDeleted = table.Column<bool>(type: "INTEGER", nullable: false),
                    ServerDeletedAt = table.Column<DateTimeOffset>(type: "TEXT", nullable: true),
                    SyncStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    LastSyncErrorMessage = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Clients", x => x.Id);
                    // Clients are deleted together with their workspace.
                    table.ForeignKey(
                        name: "FK_Clients_Workspaces_WorkspaceId",
                        column: x => x.WorkspaceId,
                        principalTable: "Workspaces",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Must come before every tag link table, each of which names Tags as a principal
            // table.
            migrationBuilder.CreateTable(
                name: "Tags",
                columns: table => new
                {
                    Id = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    ServerId = table.Column<long>(type: "INTEGER", nullable: true),
                    At = table.Column<long>(type: "INTEGER", nullable: false),
                    Name = table.Column<string>(type: "TEXT", nullable: true),
                    WorkspaceId = table.Column<long>(type: "INTEGER", nullable: false),
                    IsDeleted = table.Column<bool>(type: "INTEGER", nullable: false),
                    ServerDeletedAt = table.Column<DateTimeOffset>(type: "TEXT", nullable: true),
                    SyncStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    LastSyncErrorMessage = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Tags", x => x.Id);
                    // Tags are deleted with their workspace, and deleting a tag removes its rows
                    // from every tag link table through their cascades.
                    table.ForeignKey(
                        name: "FK_Tags_Workspaces_WorkspaceId",
                        column: x => x.WorkspaceId,
                        principalTable: "Workspaces",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Email is required and ServerId is nullable. DefaultWorkspaceIdBackup is a plain
            // column, not a foreign key.
            migrationBuilder.CreateTable(
                name: "Users",
                columns: table => new
                {
                    Id = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    FullName = table.Column<string>(type: "TEXT", nullable: true),
                    ServerId = table.Column<long>(type: "INTEGER", nullable: true),
                    At = table.Column<long>(type: "INTEGER", nullable: false),
                    Email = table.Column<string>(type: "TEXT", nullable: false),
                    ApiToken = table.Column<string>(type: "TEXT", nullable: true),
                    DefaultWorkspaceId = table.Column<long>(type: "INTEGER", nullable: true),
                    BeginningOfWeek = table.Column<int>(type: "INTEGER", nullable: false),
                    ImageUrl = table.Column<string>(type: "TEXT", nullable: true),
                    Timezone = table.Column<string>(type: "TEXT", nullable: true),
                    SyncStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    LastSyncErrorMessage = table.Column<string>(type: "TEXT", nullable: true),
                    DefaultWorkspaceIdBackup = table.Column<long>(type: "INTEGER", nullable: true),
                    DefaultWorkspaceIdSyncStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    BeginningOfWeekBackup = table.Column<int>(type: "INTEGER", nullable: false),
                    BeginningOfWeekSyncStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    AuthorizationUpdatedAt = table.Column<long>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Users", x => x.Id);
                    // Deleting the default workspace keeps the user and clears DefaultWorkspaceId;
                    // DefaultWorkspaceIdBackup is not touched by this action.
                    table.ForeignKey(
                        name: "FK_Users_Workspaces_DefaultWorkspaceId",
                        column: x => x.DefaultWorkspaceId,
                        principalTable: "Workspaces",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                });

            // Each synced field again has a value, a Backup and a SyncStatus column.
            // ClientIdBackup has no foreign key, so when a client is deleted the SetNull below
            // clears ClientId only and ClientIdBackup keeps the old id.
            migrationBuilder.CreateTable(
                name: "Projects",
                columns: table => new
                {
                    Id = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    ServerId = table.Column<long>(type: "INTEGER", nullable: true),
                    At = table.Column<long>(type: "INTEGER", nullable: false),
                    Name = table.Column<string>(type: "TEXT", nullable: true),
                    NameBackup = table.Column<string>(type: "TEXT", nullable: true),
                    NameSyncStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    IsPrivate = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsPrivateBackup = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsPrivateSyncStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    IsActive = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsActiveBackup = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsActiveSyncStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    IsPinned = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsPinnedBackup = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsPinnedSyncStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    Color = table.Column<string>(type: "TEXT", nullable: true),
                    ColorBackup = table.Column<string>(type: "TEXT", nullable: true),
                    ColorSyncStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    ClientId = table.Column<long>(type: "INTEGER", nullable: true),
                    ClientIdBackup = table.Column<long>(type: "INTEGER", nullable: true),
                    ClientIdSyncStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    IsBillable = table.Column<bool>(type: "INTEGER", nullable: true),
                    WorkspaceId = table.Column<long>(type: "INTEGER", nullable: false),
                    IsDeleted = table.Column<bool>(type: "INTEGER", nullable: false),
                    ServerDeletedAt = table.Column<DateTimeOffset>(type: "TEXT", nullable: true),
                    Permissions = table.Column<string>(type: "TEXT", nullable: true),
                    SyncStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    LastSyncErrorMessage = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Projects", x => x.Id);
                    table.ForeignKey(
                        name: "FK_Projects_Clients_ClientId",
                        column: x => x.ClientId,
                        principalTable: "Clients",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                    // Projects are deleted with their workspace, and that in turn deletes their
                    // tasks.
                    table.ForeignKey(
                        name: "FK_Projects_Workspaces_WorkspaceId",
                        column: x => x.WorkspaceId,
                        principalTable: "Workspaces",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // ProjectId is required, so every task belongs to a project.
            migrationBuilder.CreateTable(
                name: "Tasks",
                columns: table => new
                {
                    Id = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    ServerId = table.Column<long>(type: "INTEGER", nullable: true),
                    At = table.Column<long>(type: "INTEGER", nullable: false),
                    Name = table.Column<string>(type: "TEXT", nullable: true),
                    IsActive = table.Column<bool>(type: "INTEGER", nullable: false),
                    WorkspaceId = table.Column<long>(type: "INTEGER", nullable: false),
                    ProjectId = table.Column<long>(type: "INTEGER", nullable: false),
                    IsDeleted = table.Column<bool>(type: "INTEGER", nullable: false),
                    ServerDeletedAt = table.Column<DateTimeOffset>(type: "TEXT", nullable: true),
                    SyncStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    LastSyncErrorMessage = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Tasks", x => x.Id);
                    // Deleting a project deletes its tasks. For example, removing one project
                    // clears ProjectId on its time entries, favorites and autotracking rules,
                    // deletes its tasks, and through those deleted tasks also clears TaskId on the
                    // same kinds of rows.
                    table.ForeignKey(
                        name: "FK_Tasks_Projects_ProjectId",
                        column: x => x.ProjectId,
                        principalTable: "Projects",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_Tasks_Workspaces_WorkspaceId",
                        column: x => x.WorkspaceId,
                        principalTable: "Workspaces",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // All three links are SetNull, so a rule survives the deletion of its project, task or
            // workspace, with the matching column cleared. UniqueId is a Guid stored as TEXT.
            migrationBuilder.CreateTable(
                name: "AutotrackingRules",
                columns: table => new
                {
                    Id = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    UniqueId = table.Column<Guid>(type: "TEXT", nullable: false),
                    Type = table.Column<int>(type: "INTEGER", nullable: false),
                    Enabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    Description = table.Column<string>(type: "TEXT", nullable: true),
                    IsBillable = table.Column<bool>(type: "INTEGER", nullable: false),
                    ProjectId = table.Column<long>(type: "INTEGER", nullable: true),
                    WorkspaceId = table.Column<long>(type: "INTEGER", nullable: true),
                    TaskId = table.Column<long>(type: "INTEGER", nullable: true),
                    SkipWhenTimerIsRunning = table.Column<bool>(type: "INTEGER", nullable: false),
                    StartWithoutConfirmation = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AutotrackingRules", x => x.Id);
                    table.ForeignKey(
                        name: "FK_AutotrackingRules_Projects_ProjectId",
                        column: x => x.ProjectId,
                        principalTable: "Projects",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                    table.ForeignKey(
                        name: "FK_AutotrackingRules_Tasks_TaskId",
                        column: x => x.TaskId,
                        principalTable: "Tasks",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                    // Even the workspace link is cleared rather than cascaded here, unlike the
                    // tables that require a WorkspaceId.
                    table.ForeignKey(
                        name: "FK_AutotrackingRules_Workspaces_WorkspaceId",
                        column: x => x.WorkspaceId,
                        principalTable: "Workspaces",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                });

            // WorkspaceId is required and cascades, while ProjectId and TaskId are cleared when
            // their project or task is deleted.
            migrationBuilder.CreateTable(
                name: "Favorites",
                columns: table => new
                {
                    Id = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    ServerId = table.Column<long>(type: "INTEGER", nullable: true),
                    At = table.Column<long>(type: "INTEGER", nullable: false),
                    WorkspaceId = table.Column<long>(type: "INTEGER", nullable: false),
                    Description = table.Column<string>(type: "TEXT", nullable: true),
                    IsBillable = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsPublic = table.Column<bool>(type: "INTEGER", nullable: false),
                    ProjectId = table.Column<long>(type: "INTEGER", nullable: true),
                    TaskId = table.Column<long>(type: "INTEGER", nullable: true),
                    Rank = table.Column<int>(type: "INTEGER", nullable: false),
                    IsDeleted = table.Column<bool>(type: "INTEGER", nullable: false),
                    ServerDeletedAt = table.Column<DateTimeOffset>(type: "TEXT", nullable: true),
                    IsDeletedBackup = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsDeletedSyncStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    IsInaccessible = table.Column<bool>(type: "INTEGER", nullable: false),
                    SyncStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    LastSyncErrorMessage = table.Column<string>(type: "TEXT", nullable: true),
                    Permissions = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Favorites", x => x.Id);
                    table.ForeignKey(
                        name: "FK_Favorites_Projects_ProjectId",
                        column: x => x.ProjectId,
                        principalTable: "Projects",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                    table.ForeignKey(
                        name: "FK_Favorites_Tasks_TaskId",
                        column: x => x.TaskId,
                        principalTable: "Tasks",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                    table.ForeignKey(
                        name: "FK_Favorites_Workspaces_WorkspaceId",
                        column: x => x.WorkspaceId,
                        principalTable: "Workspaces",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // TagsIdsBackup and TagsIdsSyncStatus have no value column beside them, because the
            // current tags are the TimeEntryTags rows. ProjectIdBackup, TaskIdBackup and
            // WorkspaceIdBackup are plain integers, so the SetNull actions below clear the live
            // ids but leave the backups as they were.
            migrationBuilder.CreateTable(
                name: "TimeEntries",
                columns: table => new
                {
                    Id = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    ServerId = table.Column<long>(type: "INTEGER", nullable: true),
                    At = table.Column<long>(type: "INTEGER", nullable: false),
                    Description = table.Column<string>(type: "TEXT", nullable: true),
                    DescriptionBackup = table.Column<string>(type: "TEXT", nullable: true),
                    DescriptionSyncStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    Start = table.Column<long>(type: "INTEGER", nullable: false),
                    StartBackup = table.Column<long>(type: "INTEGER", nullable: false),
                    StartSyncStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    Duration = table.Column<long>(type: "INTEGER", nullable: true),
                    DurationBackup = table.Column<long>(type: "INTEGER", nullable: true),
                    DurationSyncStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    IsBillable = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsBillableBackup = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsBillableSyncStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    WorkspaceId = table.Column<long>(type: "INTEGER", nullable: false),
                    WorkspaceIdBackup = table.Column<long>(type: "INTEGER", nullable: false),
                    WorkspaceIdSyncStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    ProjectId = table.Column<long>(type: "INTEGER", nullable: true),
                    ProjectIdBackup = table.Column<long>(type: "INTEGER", nullable: true),
                    ProjectIdSyncStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    TaskId = table.Column<long>(type: "INTEGER", nullable: true),
                    TaskIdBackup = table.Column<long>(type: "INTEGER", nullable: true),
                    TaskIdSyncStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    TagsIdsBackup = table.Column<string>(type: "TEXT", nullable: true),
                    TagsIdsSyncStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    UserServerId = table.Column<long>(type: "INTEGER", nullable: false),
                    IsDeleted = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsDeletedBackup = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsDeletedSyncStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    ServerDeletedAt = table.Column<DateTimeOffset>(type: "TEXT", nullable: true),
                    IsInaccessible = table.Column<bool>(type: "INTEGER", nullable: false),
                    StartOrigin = table.Column<int>(type: "INTEGER", nullable: true),
                    SyncStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    LastSyncErrorMessage = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_TimeEntries", x => x.Id);
                    table.ForeignKey(
                        name: "FK_TimeEntries_Projects_ProjectId",
                        column: x => x.ProjectId,
                        principalTable: "Projects",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                    table.ForeignKey(
                        name: "FK_TimeEntries_Tasks_TaskId",
                        column: x => x.TaskId,
                        principalTable: "Tasks",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                    // Entries are deleted with their workspace, and their TimeEntryTags,
                    // AutotrackingContext and PomodoroContext rows follow through those tables'
                    // own cascades.
                    table.ForeignKey(
                        name: "FK_TimeEntries_Workspaces_WorkspaceId",
                        column: x => x.WorkspaceId,
                        principalTable: "Workspaces",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Parameters are removed together with their rule.
            migrationBuilder.CreateTable(
                name: "AutotrackingRulesParameters",
                columns: table => new
                {
                    Id = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Name = table.Column<string>(type: "TEXT", nullable: true),
                    Value = table.Column<string>(type: "TEXT", nullable: true),
                    RuleId = table.Column<long>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AutotrackingRulesParameters", x => x.Id);
                    table.ForeignKey(
                        name: "FK_AutotrackingRulesParameters_AutotrackingRules_RuleId",
                        column: x => x.RuleId,
                        principalTable: "AutotrackingRules",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // One row per rule and tag pair. The rule id leads the key, so only TagsId gets an
            // extra index.
            migrationBuilder.CreateTable(
                name: "AutotrackingRuleTags",
                columns: table => new
                {
                    AutotrackingRuleId = table.Column<long>(type: "INTEGER", nullable: false),
                    TagsId = table.Column<long>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AutotrackingRuleTags", x => new { x.AutotrackingRuleId, x.TagsId });
                    table.ForeignKey(
                        name: "FK_AutotrackingRuleTags_AutotrackingRules_AutotrackingRuleId",
                        column: x => x.AutotrackingRuleId,
                        principalTable: "AutotrackingRules",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_AutotrackingRuleTags_Tags_TagsId",
                        column: x => x.TagsId,
                        principalTable: "Tags",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // One row per favorite and tag pair. Deleting either side removes only the link.
            migrationBuilder.CreateTable(
                name: "FavoriteTags",
                columns: table => new
                {
                    FavoritesId = table.Column<long>(type: "INTEGER", nullable: false),
                    TagsId = table.Column<long>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_FavoriteTags", x => new { x.FavoritesId, x.TagsId });
                    table.ForeignKey(
                        name: "FK_FavoriteTags_Favorites_FavoritesId",
                        column: x => x.FavoritesId,
                        principalTable: "Favorites",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_FavoriteTags_Tags_TagsId",
                        column: x => x.TagsId,
                        principalTable: "Tags",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // The key is TimeEntryId alone, so an entry has at most one autotracking context and
            // therefore at most one rule. Deleting the rule deletes these context rows but not the
            // entries.
            migrationBuilder.CreateTable(
                name: "AutotrackingContext",
                columns: table => new
                {
                    TimeEntryId = table.Column<long>(type: "INTEGER", nullable: false),
                    AutotrackingRuleId = table.Column<long>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AutotrackingContext", x => x.TimeEntryId);
                    table.ForeignKey(
                        name: "FK_AutotrackingContext_AutotrackingRules_AutotrackingRuleId",
                        column: x => x.AutotrackingRuleId,
                        principalTable: "AutotrackingRules",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_AutotrackingContext_TimeEntries_TimeEntryId",
                        column: x => x.TimeEntryId,
                        principalTable: "TimeEntries",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Also keyed by TimeEntryId alone, so there is one session type per entry, and the row
            // is deleted with the entry.
            migrationBuilder.CreateTable(
                name: "PomodoroContext",
                columns: table => new
                {
                    TimeEntryId = table.Column<long>(type: "INTEGER", nullable: false),
                    PomodoroSessionType = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PomodoroContext", x => x.TimeEntryId);
                    table.ForeignKey(
                        name: "FK_PomodoroContext_TimeEntries_TimeEntryId",
                        column: x => x.TimeEntryId,
                        principalTable: "TimeEntries",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // The key puts TagsId first, the reverse of the other tag link tables, so the extra
            // index below is on TimeEntriesId rather than TagsId.
            migrationBuilder.CreateTable(
                name: "TimeEntryTags",
                columns: table => new
                {
                    TagsId = table.Column<long>(type: "INTEGER", nullable: false),
                    TimeEntriesId = table.Column<long>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_TimeEntryTags", x => new { x.TagsId, x.TimeEntriesId });
                    table.ForeignKey(
                        name: "FK_TimeEntryTags_Tags_TagsId",
                        column: x => x.TagsId,
                        principalTable: "Tags",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_TimeEntryTags_TimeEntries_TimeEntriesId",
                        column: x => x.TimeEntriesId,
                        principalTable: "TimeEntries",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Every foreign key column gets an index unless it leads a primary key, so cascades
            // and SetNull actions find child rows without scanning the whole table.
            migrationBuilder.CreateIndex(
                name: "IX_AutotrackingContext_AutotrackingRuleId",
                table: "AutotrackingContext",
                column: "AutotrackingRuleId");

            migrationBuilder.CreateIndex(
                name: "IX_AutotrackingRules_ProjectId",
                table: "AutotrackingRules",
                column: "ProjectId");

            migrationBuilder.CreateIndex(
                name: "IX_AutotrackingRules_TaskId",
                table: "AutotrackingRules",
                column: "TaskId");

            migrationBuilder.CreateIndex(
                name: "IX_AutotrackingRules_WorkspaceId",
                table: "AutotrackingRules",
                column: "WorkspaceId");

            migrationBuilder.CreateIndex(
                name: "IX_AutotrackingRulesParameters_RuleId",
                table: "AutotrackingRulesParameters",
                column: "RuleId");

            migrationBuilder.CreateIndex(
                name: "IX_AutotrackingRuleTags_TagsId",
                table: "AutotrackingRuleTags",
                column: "TagsId");

            migrationBuilder.CreateIndex(
                name: "IX_Clients_ServerId",
                table: "Clients",
                column: "ServerId");

            migrationBuilder.CreateIndex(
                name: "IX_Clients_WorkspaceId",
                table: "Clients",
                column: "WorkspaceId");

            migrationBuilder.CreateIndex(
                name: "IX_ExternalCalendarEvents_CalendarId",
                table: "ExternalCalendarEvents",
                column: "CalendarId");

            migrationBuilder.CreateIndex(
                name: "IX_ExternalCalendars_IntegrationId",
                table: "ExternalCalendars",
                column: "IntegrationId");

            migrationBuilder.CreateIndex(
                name: "IX_Favorites_ProjectId",
                table: "Favorites",
                column: "ProjectId");

            migrationBuilder.CreateIndex(
                name: "IX_Favorites_ServerId",
                table: "Favorites",
                column: "ServerId");

            migrationBuilder.CreateIndex(
                name: "IX_Favorites_TaskId",
                table: "Favorites",
                column: "TaskId");

            migrationBuilder.CreateIndex(
                name: "IX_Favorites_WorkspaceId",
                table: "Favorites",
                column: "WorkspaceId");

            migrationBuilder.CreateIndex(
                name: "IX_FavoriteTags_TagsId",
                table: "FavoriteTags",
                column: "TagsId");

            // Unique. SQLite treats nulls in a unique index as distinct, so many organizations
            // without a server id can coexist while a second row with the same server id is
            // rejected.
            migrationBuilder.CreateIndex(
                name: "IX_Organizations_ServerId",
                table: "Organizations",
                column: "ServerId",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_Projects_ClientId",
                table: "Projects",
                column: "ClientId");

            // The ServerId indexes on Clients, Projects, Tags, Tasks, Favorites and TimeEntries
            // are not unique, unlike those on Organizations and Workspaces.
            migrationBuilder.CreateIndex(
                name: "IX_Projects_ServerId",
                table: "Projects",
                column: "ServerId");

            migrationBuilder.CreateIndex(
                name: "IX_Projects_WorkspaceId",
                table: "Projects",
                column: "WorkspaceId");

            migrationBuilder.CreateIndex(
                name: "IX_Tags_ServerId",
                table: "Tags",
                column: "ServerId");

            migrationBuilder.CreateIndex(
                name: "IX_Tags_WorkspaceId",
                table: "Tags",
                column: "WorkspaceId");

            migrationBuilder.CreateIndex(
                name: "IX_Tasks_ProjectId",
                table: "Tasks",
                column: "ProjectId");

            migrationBuilder.CreateIndex(
                name: "IX_Tasks_ServerId",
                table: "Tasks",
                column: "ServerId");

            migrationBuilder.CreateIndex(
                name: "IX_Tasks_WorkspaceId",
                table: "Tasks",
                column: "WorkspaceId");

            migrationBuilder.CreateIndex(
                name: "IX_TimeEntries_ProjectId",
                table: "TimeEntries",
                column: "ProjectId");

            migrationBuilder.CreateIndex(
                name: "IX_TimeEntries_ServerId",
                table: "TimeEntries",
                column: "ServerId");

            migrationBuilder.CreateIndex(
                name: "IX_TimeEntries_TaskId",
                table: "TimeEntries",
                column: "TaskId");

            migrationBuilder.CreateIndex(
                name: "IX_TimeEntries_WorkspaceId",
                table: "TimeEntries",
                column: "WorkspaceId");

            // Covers the second key column, since TagsId is already the leading column of the
            // primary key.
            migrationBuilder.CreateIndex(
                name: "IX_TimeEntryTags_TimeEntriesId",
                table: "TimeEntryTags",
                column: "TimeEntriesId");

            // Lets the SetNull from Workspaces find the affected users without a scan.
            migrationBuilder.CreateIndex(
                name: "IX_Users_DefaultWorkspaceId",
                table: "Users",
                column: "DefaultWorkspaceId");

            migrationBuilder.CreateIndex(
                name: "IX_Workspaces_OrganizationId",
                table: "Workspaces",
                column: "OrganizationId");

            // Same rule as for Organizations: nulls may repeat, but each real server id appears at
            // most once.
            migrationBuilder.CreateIndex(
                name: "IX_Workspaces_ServerId",
                table: "Workspaces",
                column: "ServerId",
                unique: true);
        }
    }
}
