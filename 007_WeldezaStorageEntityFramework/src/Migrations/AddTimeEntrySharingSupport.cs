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
        /// Up only adds columns, tables and indexes; no existing row or column is rewritten, so
        /// data already in the store survives the upgrade.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.AddColumn<DateTimeOffset>(
                name: "UsersLastFetchedAt",
                table: "Workspaces",
                nullable: true);

            // Existing entries get false, since a NOT NULL column added to a populated SQLite
            // table needs a default for the rows already there.
            migrationBuilder.AddColumn<bool>(
                name: "ReferencesUnknownUsers",
                table: "TimeEntries",
                nullable: false,
                defaultValue: false);

            // Existing entries start with an empty string, meaning they are shared with nobody;
            // the non-null default lets the column be added to existing rows.
            migrationBuilder.AddColumn<string>("SharedWithServerUserIds", "TimeEntries", nullable: false, defaultValue: "");
            // Defaults to empty like the main column, so current and backup values agree on
            // existing rows.
            migrationBuilder.AddColumn<string>("SharedWithServerUserIdsBackup", "TimeEntries", nullable: false, defaultValue: "");
            // Existing entries start at sync status 0, the same value for every row created before
            // sharing existed.
            migrationBuilder.AddColumn<int>("SharedWithServerUserIdsSyncStatus", "TimeEntries", nullable: false, defaultValue: 0);

            // Unlike the link tables below, this table has a surrogate key and foreign keys to
            // local projects, tasks and workspaces.
            migrationBuilder.CreateTable(
                name: "SharedTimeEntryInvitations",
                columns: table => new
                    {
                        Id = table.Column<long>(nullable: false)
                            .Annotation("Sqlite:Autoincrement", true),
                        ServerIdOfTheInviter = table.Column<long>(nullable: true),
                        ServerUserId = table.Column<long>(nullable: false),
                        ServerWorkspaceId = table.Column<long>(nullable: false),
                        Description = table.Column<string>(nullable: false),
                        Start = table.Column<string>(nullable: false),
                        Duration = table.Column<long>(nullable: false),
                        ProjectId = table.Column<long>(nullable: true),
                        TaskId = table.Column<long>(nullable: true),
                        Billable = table.Column<bool>(nullable: false),
                        WorkspaceId = table.Column<long>(nullable: false),
                        ServerId = table.Column<long>(nullable: true),
                        LastModified = table.Column<string>(nullable: false),
                        IsDeleted = table.Column<bool>(nullable: false),
                        InvitationState = table.Column<int>(nullable: false),
                        SyncStatus = table.Column<int>(nullable: false),
                        UninvitedReason = table.Column<string>(nullable: true)
                    },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SharedTimeEntryInvitations", x => x.Id);
                    // Deleting a project keeps the invitation and clears its ProjectId, which is
                    // why the column is nullable.
                    table.ForeignKey(
                        name: "FK_SharedTimeEntryInvitations_Projects_ProjectId",
                        column: x => x.ProjectId,
                        principalTable: "Projects",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                    // Same rule as for projects: a deleted task leaves the invitation with a null
                    // TaskId.
                    table.ForeignKey(
                        name: "FK_SharedTimeEntryInvitations_Tasks_TaskId",
                        column: x => x.TaskId,
                        principalTable: "Tasks",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                    // Invitations belong to a workspace and are removed together with it.
                    table.ForeignKey(
                        name: "FK_SharedTimeEntryInvitations_Workspaces_WorkspaceId",
                        column: x => x.WorkspaceId,
                        principalTable: "Workspaces",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // WorkspaceId is the local workspace key, so removing a workspace also removes its
            // cached users.
            migrationBuilder.CreateTable(
                name: "WorkspaceUsers",
                columns: table => new
                    {
                        Id = table.Column<long>(nullable: false)
                            .Annotation("Sqlite:Autoincrement", true),
                        WorkspaceId = table.Column<long>(nullable: false),
                        UserId = table.Column<long>(nullable: false),
                        ExpirationDate = table.Column<string>(nullable: false),
                        ETag = table.Column<string>(nullable: false)
                    },
                constraints: table =>
                {
                    table.PrimaryKey("PK_WorkspaceUsers", x => x.Id);
                    table.ForeignKey(
                        name: "FK_WorkspaceUsers_Workspaces_WorkspaceId",
                        column: x => x.WorkspaceId,
                        principalTable: "Workspaces",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // No primary key or foreign key is declared, so the database does not reject duplicate
            // pairs or ids with no matching row; the code writing these rows must keep them
            // consistent.
            migrationBuilder.CreateTable(
                name: "SharedTimeEntryInvitationTags",
                columns: table => new
                {
                    SharedTimeEntryInvitationId = table.Column<long>(nullable: false),
                    TagsId = table.Column<long>(nullable: false)
                });

            // No key or foreign key here either, so deleting an invitation leaves its invitee rows
            // in place unless they are removed separately.
            migrationBuilder.CreateTable(
                name: "SharedTimeEntryInvitees",
                columns: table => new
                {
                    SharedTimeEntryInvitationId = table.Column<long>(nullable: false),
                    ServerUserId = table.Column<long>(nullable: false)
                });

            // Rows are not tied to TimeEntries by a constraint, so removing a time entry does not
            // remove its invitee rows.
            migrationBuilder.CreateTable(
                name: "TimeEntryInvitees",
                columns: table => new
                {
                    TimeEntryId = table.Column<long>(nullable: false),
                    ServerUserId = table.Column<long>(nullable: false)
                });

            // One index per foreign key column keeps the SetNull and Cascade actions from scanning
            // the whole table when a project, task or workspace is deleted.
            migrationBuilder.CreateIndex(
                name: "IX_SharedTimeEntryInvitations_ProjectId",
                table: "SharedTimeEntryInvitations",
                column: "ProjectId");

            migrationBuilder.CreateIndex(
                name: "IX_SharedTimeEntryInvitations_TaskId",
                table: "SharedTimeEntryInvitations",
                column: "TaskId");

            migrationBuilder.CreateIndex(
                name: "IX_SharedTimeEntryInvitations_WorkspaceId",
                table: "SharedTimeEntryInvitations",
                column: "WorkspaceId");

            // Only the tag side is indexed; lookups by invitation in this table have no index.
            migrationBuilder.CreateIndex(
                name: "IX_SharedTimeEntryInvitationTags_TagsId",
                table: "SharedTimeEntryInvitationTags",
                column: "TagsId");

            migrationBuilder.CreateIndex(
                name: "IX_SharedTimeEntryInvitees_SharedTimeEntryInvitationId",
                table: "SharedTimeEntryInvitees",
                column: "SharedTimeEntryInvitationId");

            migrationBuilder.CreateIndex(
                name: "IX_TimeEntryInvitees_TimeEntryId",
                table: "TimeEntryInvitees",
                column: "TimeEntryId");

            migrationBuilder.CreateIndex(
                name: "IX_WorkspaceUsers_WorkspaceId",
                table: "WorkspaceUsers",
                column: "WorkspaceId");
        }
    }
}
