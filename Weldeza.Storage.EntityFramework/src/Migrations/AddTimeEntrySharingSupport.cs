/*
 * Extends the SQLite schema so that time entries can be shared. Up adds bookkeeping columns to
 * Workspaces and TimeEntries. It then creates an invitations table, user and user-group tables,
 * and join tables that link users, groups, workspaces, invitations and tags. Every step runs in
 * the order written: referenced tables have to exist before any foreign key or index names them.
 * Projects, Tasks, Workspaces, Tags and TimeEntries are expected to exist already.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Weldeza.Storage.EntityFramework.Migrations
{
    [DbContext(typeof(WeldezaDatabase))]
    [Migration("20240607103119_AddTimeEntrySharingSupport")]
    public partial class AddTimeEntrySharingSupport : Migration
    {
        /// <summary>
        /// Creation order matters. UserAccountGroups and UserAccounts are built before the join
        /// tables whose foreign keys point at them, and SharedTimeEntryInvitations is built before
        /// SharedTimeEntryInvitationTags.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is nullable and has no default, so every workspace row that already
            // exists gets NULL here until the application writes a time.
            migrationBuilder.AddColumn<DateTimeOffset>(
                name: "UsersLastFetchedAt",
                table: "Workspaces",
                nullable: true);

            // SQLite cannot add a NOT NULL column to an existing table without a non-null default,
            // so defaultValue false is required here; every existing entry starts as false.
            migrationBuilder.AddColumn<bool>(
                name: "ReferencesUnknownUsers",
                table: "TimeEntries",
                nullable: false,
                defaultValue: false);

            // Positional arguments are name then table. The empty-string default gives the
            // required non-null value to every existing time entry.
            migrationBuilder.AddColumn<string>("SharedWithServerUserIds", "TimeEntries", nullable: false, defaultValue: "");
            // The backup column uses the same empty-string default, so existing rows hold matching
            // empty values in both columns after the upgrade.
            migrationBuilder.AddColumn<string>("SharedWithServerUserIdsBackup", "TimeEntries", nullable: false, defaultValue: "");
            // Existing entries get status 0. The migration sets no other value, so code that reads
            // this column has to accept 0 for old rows.
            migrationBuilder.AddColumn<int>("SharedWithServerUserIdsSyncStatus", "TimeEntries", nullable: false, defaultValue: 0);

            // Times and durations are stored as INTEGER longs, and bools as SQLite INTEGER 0/1.
            // InviteesServerIds is a single TEXT column, unlike the join tables created later.
            migrationBuilder.CreateTable(
                name: "SharedTimeEntryInvitations",
                columns: table => new
                {
                    Id = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    ServerId = table.Column<long>(type: "INTEGER", nullable: true),
                    At = table.Column<long>(type: "INTEGER", nullable: false),
                    SharedByUserServerId = table.Column<long>(type: "INTEGER", nullable: false),
                    SharedByUserName = table.Column<string>(type: "TEXT", nullable: true),
                    Description = table.Column<string>(type: "TEXT", nullable: true),
                    WorkspaceId = table.Column<long>(type: "INTEGER", nullable: false),
                    ProjectId = table.Column<long>(type: "INTEGER", nullable: true),
                    TaskId = table.Column<long>(type: "INTEGER", nullable: true),
                    IsBillable = table.Column<bool>(type: "INTEGER", nullable: false),
                    Start = table.Column<long>(type: "INTEGER", nullable: false),
                    Duration = table.Column<long>(type: "INTEGER", nullable: true),
                    ReferencesUnknownUsers = table.Column<bool>(type: "INTEGER", nullable: false),
                    InviteesServerIds = table.Column<string>(type: "TEXT", nullable: true),
                    Status = table.Column<int>(type: "INTEGER", nullable: false),
                    SyncStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    LastSyncErrorMessage = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // Id is the only key here; ServerId is nullable and not unique, so rows can
                    // exist without a server id.
                    table.PrimaryKey("PK_SharedTimeEntryInvitations", x => x.Id);
                    // SetNull keeps the invitation when its project is deleted and just clears
                    // ProjectId, which is why ProjectId is declared nullable.
                    table.ForeignKey(
                        name: "FK_SharedTimeEntryInvitations_Projects_ProjectId",
                        column: x => x.ProjectId,
                        principalTable: "Projects",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                    // Deleting a task works the same way: the invitation survives with a NULL
                    // TaskId.
                    table.ForeignKey(
                        name: "FK_SharedTimeEntryInvitations_Tasks_TaskId",
                        column: x => x.TaskId,
                        principalTable: "Tasks",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                    // Unlike project and task, deleting a workspace deletes all of its
                    // invitations; WorkspaceId is NOT NULL, so SetNull would not be possible here.
                    table.ForeignKey(
                        name: "FK_SharedTimeEntryInvitations_Workspaces_WorkspaceId",
                        column: x => x.WorkspaceId,
                        principalTable: "Workspaces",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // The users and user groups of each workspace, whom entries can be shared with. Removing
            // a workspace, user or group removes its links.
            migrationBuilder.CreateTable(
                name: "UserAccountGroups",
                columns: table => new
                {
                    Id = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    ServerId = table.Column<long>(type: "INTEGER", nullable: false),
                    Name = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // Only the local Id is keyed. No unique constraint is declared on ServerId, so
                    // the schema alone does not prevent two rows with the same server id.
                    table.PrimaryKey("PK_UserAccountGroups", x => x.Id);
                });

            // Same shape as the group table plus Email; ServerId is required, while Name and Email
            // are nullable.
            migrationBuilder.CreateTable(
                name: "UserAccounts",
                columns: table => new
                {
                    Id = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    ServerId = table.Column<long>(type: "INTEGER", nullable: false),
                    Name = table.Column<string>(type: "TEXT", nullable: true),
                    Email = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // As with groups, ServerId carries no uniqueness constraint at this level.
                    table.PrimaryKey("PK_UserAccounts", x => x.Id);
                });

            // A many-to-many link between groups and users with no columns of its own, so each row
            // is just one membership.
            migrationBuilder.CreateTable(
                name: "UserAccountGroupUserAccounts",
                columns: table => new
                {
                    UserAccountGroupId = table.Column<long>(type: "INTEGER", nullable: false),
                    UsersId = table.Column<long>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // The composite key allows each group/user pair once; inserting the same pair
                    // twice fails instead of creating a duplicate.
                    table.PrimaryKey("PK_UserAccountGroupUserAccounts", x => new { x.UserAccountGroupId, x.UsersId });
                    // Deleting a group removes its membership rows but leaves the users.
                    table.ForeignKey(
                        name: "FK_UserAccountGroupUserAccounts_UserAccountGroups_UserAccountGroupId",
                        column: x => x.UserAccountGroupId,
                        principalTable: "UserAccountGroups",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Deleting a user removes that user's memberships in every group.
                    table.ForeignKey(
                        name: "FK_UserAccountGroupUserAccounts_UserAccounts_UsersId",
                        column: x => x.UsersId,
                        principalTable: "UserAccounts",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Links groups to the workspaces they appear in; one group can belong to several
            // workspaces.
            migrationBuilder.CreateTable(
                name: "WorkspaceUserAccountGroups",
                columns: table => new
                {
                    UserAccountGroupsId = table.Column<long>(type: "INTEGER", nullable: false),
                    WorkspacesId = table.Column<long>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // The key leads with UserAccountGroupsId, so it serves lookups by group;
                    // lookups by workspace rely on the index created further down.
                    table.PrimaryKey("PK_WorkspaceUserAccountGroups", x => new { x.UserAccountGroupsId, x.WorkspacesId });
                    table.ForeignKey(
                        name: "FK_WorkspaceUserAccountGroups_UserAccountGroups_UserAccountGroupsId",
                        column: x => x.UserAccountGroupsId,
                        principalTable: "UserAccountGroups",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_WorkspaceUserAccountGroups_Workspaces_WorkspacesId",
                        column: x => x.WorkspacesId,
                        principalTable: "Workspaces",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Same many-to-many pattern between user accounts and workspaces.
            migrationBuilder.CreateTable(
                name: "WorkspaceUserAccounts",
                columns: table => new
                {
                    UserAccountsId = table.Column<long>(type: "INTEGER", nullable: false),
                    WorkspacesId = table.Column<long>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // A given user is linked to a given workspace at most once.
                    table.PrimaryKey("PK_WorkspaceUserAccounts", x => new { x.UserAccountsId, x.WorkspacesId });
                    table.ForeignKey(
                        name: "FK_WorkspaceUserAccounts_UserAccounts_UserAccountsId",
                        column: x => x.UserAccountsId,
                        principalTable: "UserAccounts",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_WorkspaceUserAccounts_Workspaces_WorkspacesId",
                        column: x => x.WorkspacesId,
                        principalTable: "Workspaces",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Removing an invitation or a tag removes the links between them.
            migrationBuilder.CreateTable(
                name: "SharedTimeEntryInvitationTags",
                columns: table => new
                {
                    SharedTimeEntryInvitationId = table.Column<long>(type: "INTEGER", nullable: false),
                    TagsId = table.Column<long>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // Each tag is attached to a given invitation at most once.
                    table.PrimaryKey("PK_SharedTimeEntryInvitationTags", x => new { x.SharedTimeEntryInvitationId, x.TagsId });
                    table.ForeignKey(
                        name: "FK_SharedTimeEntryInvitationTags_SharedTimeEntryInvitations_SharedTimeEntryInvitationId",
                        column: x => x.SharedTimeEntryInvitationId,
                        principalTable: "SharedTimeEntryInvitations",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_SharedTimeEntryInvitationTags_Tags_TagsId",
                        column: x => x.TagsId,
                        principalTable: "Tags",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // The CreateIndex steps below name SharedTimeEntryInvitees and TimeEntryInvitees.
            // Those tables have to exist before the indexes are built, so this call must stay
            // ahead of them.
            createInviteesTables(migrationBuilder);

            // SQLite does not index foreign-key columns on its own. Each foreign-key column on
            // SharedTimeEntryInvitations gets an explicit index so that joins and cascade/SetNull
            // actions avoid full scans.
            migrationBuilder.CreateIndex(
                name: "IX_SharedTimeEntryInvitations_ProjectId",
                table: "SharedTimeEntryInvitations",
                column: "ProjectId");

            // Indexes TaskId for the SetNull action on task deletion and for task joins.
            migrationBuilder.CreateIndex(
                name: "IX_SharedTimeEntryInvitations_TaskId",
                table: "SharedTimeEntryInvitations",
                column: "TaskId");

            // Indexes WorkspaceId for the workspace cascade and for per-workspace queries.
            migrationBuilder.CreateIndex(
                name: "IX_SharedTimeEntryInvitations_WorkspaceId",
                table: "SharedTimeEntryInvitations",
                column: "WorkspaceId");

            // Lookups by invitation use the key; the tag side gets its own index.
            migrationBuilder.CreateIndex(
                name: "IX_SharedTimeEntryInvitationTags_TagsId",
                table: "SharedTimeEntryInvitationTags",
                column: "TagsId");

            // Indexes the invitation side of the invitee rows so that they can be found by
            // invitation.
            migrationBuilder.CreateIndex(
                name: "IX_SharedTimeEntryInvitees_SharedTimeEntryInvitationId",
                table: "SharedTimeEntryInvitees",
                column: "SharedTimeEntryInvitationId");

            // Indexes the time-entry side of the invitee rows so that they can be found by entry.
            migrationBuilder.CreateIndex(
                name: "IX_TimeEntryInvitees_TimeEntryId",
                table: "TimeEntryInvitees",
                column: "TimeEntryId");

            // The composite key starts with UserAccountGroupId, so finding all groups of one user
            // needs this separate index on UsersId.
            migrationBuilder.CreateIndex(
                name: "IX_UserAccountGroupUserAccounts_UsersId",
                table: "UserAccountGroupUserAccounts",
                column: "UsersId");

            // The key starts with the group column, so this index covers the workspace side, for
            // example listing a workspace's groups or cascading a workspace delete.
            migrationBuilder.CreateIndex(
                name: "IX_WorkspaceUserAccountGroups_WorkspacesId",
                table: "WorkspaceUserAccountGroups",
                column: "WorkspacesId");

            // Same reasoning for user accounts: the key leads with UserAccountsId, and
            // WorkspacesId is indexed on its own.
            migrationBuilder.CreateIndex(
                name: "IX_WorkspaceUserAccounts_WorkspacesId",
                table: "WorkspaceUserAccounts",
                column: "WorkspacesId");
        
        }
    }
}
