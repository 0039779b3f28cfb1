using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Weldeza.Storage.EntityFramework.Migrations
{
    /// <inheritdoc />
    public partial class AddGoalsSupport : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Each goal field that syncs is kept in three columns: the value, its Backup and its
            // SyncStatus. Tracked, Recurrence, Status, Streak, IsActive, StartDate and the
            // recurrence dates have no Backup or SyncStatus column. ServerId is nullable, so a
            // goal can be stored before it has a server id. IsBillable is a nullable bool and so
            // holds three states: true, false or unset.
            migrationBuilder.CreateTable(
                name: "Goals",
                columns: table => new
                {
                    Id = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Name = table.Column<string>(type: "TEXT", nullable: true),
                    NameBackup = table.Column<string>(type: "TEXT", nullable: true),
                    NameSyncStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    Icon = table.Column<int>(type: "INTEGER", nullable: false),
                    IconBackup = table.Column<int>(type: "INTEGER", nullable: false),
                    IconSyncStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    Target = table.Column<long>(type: "INTEGER", nullable: false),
                    TargetBackup = table.Column<long>(type: "INTEGER", nullable: false),
                    TargetSyncStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    Tracked = table.Column<long>(type: "INTEGER", nullable: false),
                    Comparison = table.Column<int>(type: "INTEGER", nullable: false),
                    ComparisonBackup = table.Column<int>(type: "INTEGER", nullable: false),
                    ComparisonSyncStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    Recurrence = table.Column<int>(type: "INTEGER", nullable: false),
                    Status = table.Column<int>(type: "INTEGER", nullable: false),
                    Streak = table.Column<int>(type: "INTEGER", nullable: false),
                    IsBillable = table.Column<bool>(type: "INTEGER", nullable: true),
                    IsActive = table.Column<bool>(type: "INTEGER", nullable: false),
                    EndDate = table.Column<DateTimeOffset>(type: "TEXT", nullable: true),
                    EndDateBackup = table.Column<DateTimeOffset>(type: "TEXT", nullable: true),
                    EndDateSyncStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    LastNotifiedAt = table.Column<DateTimeOffset>(type: "TEXT", nullable: true),
                    LastNotifiedAtBackup = table.Column<DateTimeOffset>(type: "TEXT", nullable: true),
                    LastNotifiedAtSyncStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    StartDate = table.Column<long>(type: "INTEGER", nullable: false),
                    LastCompletedRecurrenceEndDate = table.Column<DateTimeOffset>(type: "TEXT", nullable: true),
                    CurrentRecurrenceStartDate = table.Column<DateTimeOffset>(type: "TEXT", nullable: true),
                    CurrentRecurrenceEndDate = table.Column<DateTimeOffset>(type: "TEXT", nullable: true),
                    WorkspaceId = table.Column<long>(type: "INTEGER", nullable: false),
                    UserServerId = table.Column<long>(type: "INTEGER", nullable: false),
                    ServerId = table.Column<long>(type: "INTEGER", nullable: true),
                    At = table.Column<long>(type: "INTEGER", nullable: false),
                    IsDeleted = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsDeletedBackup = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsDeletedSyncStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    Permissions = table.Column<string>(type: "TEXT", nullable: true),
                    SyncStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    LastSyncErrorMessage = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Goals", x => x.Id);
                    // Deleting a workspace deletes its goals, and the cascades on the three link
                    // tables below then delete the goals' tag, project and task links.
                    table.ForeignKey(
                        name: "FK_Goals_Workspaces_WorkspaceId",
                        column: x => x.WorkspaceId,
                        principalTable: "Workspaces",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // The link tables come after Goals because each one names Goals as its principal
            // table.
            migrationBuilder.CreateTable(
                name: "GoalTags",
                columns: table => new
                {
                    GoalId = table.Column<long>(type: "INTEGER", nullable: false),
                    TagsId = table.Column<long>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // The pair key lets a goal be linked to a given tag only once. Its leading
                    // column GoalId also serves lookups by goal, so only TagsId gets its own index
                    // further down.
                    table.PrimaryKey("PK_GoalTags", x => new { x.GoalId, x.TagsId });
                    table.ForeignKey(
                        name: "FK_GoalTags_Goals_GoalId",
                        column: x => x.GoalId,
                        principalTable: "Goals",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Deleting a tag removes only its link rows; the goals linked to it stay.
                    table.ForeignKey(
                        name: "FK_GoalTags_Tags_TagsId",
                        column: x => x.TagsId,
                        principalTable: "Tags",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "GoalProjects",
                columns: table => new
                {
                    GoalId = table.Column<long>(type: "INTEGER", nullable: false),
                    ProjectsId = table.Column<long>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // Same layout as GoalTags: one row per goal and project pair, with ProjectsId
                    // indexed separately below.
                    table.PrimaryKey("PK_GoalProjects", x => new { x.GoalId, x.ProjectsId });
                    table.ForeignKey(
                        name: "FK_GoalProjects_Goals_GoalId",
                        column: x => x.GoalId,
                        principalTable: "Goals",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Deleting a project removes its link rows and leaves the goals in place.
                    table.ForeignKey(
                        name: "FK_GoalProjects_Projects_ProjectsId",
                        column: x => x.ProjectsId,
                        principalTable: "Projects",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "GoalTasks",
                columns: table => new
                {
                    GoalId = table.Column<long>(type: "INTEGER", nullable: false),
                    TasksId = table.Column<long>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // Same layout again: GoalId leads the key, and TasksId is indexed on its own
                    // below.
                    table.PrimaryKey("PK_GoalTasks", x => new { x.GoalId, x.TasksId });
                    table.ForeignKey(
                        name: "FK_GoalTasks_Goals_GoalId",
                        column: x => x.GoalId,
                        principalTable: "Goals",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Deleting a task removes its link rows and leaves the goals in place.
                    table.ForeignKey(
                        name: "FK_GoalTasks_Tasks_TasksId",
                        column: x => x.TasksId,
                        principalTable: "Tasks",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateIndex(
                name: "IX_GoalProjects_ProjectsId",
                table: "GoalProjects",
                column: "ProjectsId");

            // Not unique, unlike the ServerId indexes on Organizations and Workspaces, so the
            // schema does not stop two goals from sharing a server id.
            migrationBuilder.CreateIndex(
                name: "IX_Goals_ServerId",
                table: "Goals",
                column: "ServerId");

            // Serves the cascade from Workspaces and lookups of one workspace's goals.
            migrationBuilder.CreateIndex(
                name: "IX_Goals_WorkspaceId",
                table: "Goals",
                column: "WorkspaceId");

            migrationBuilder.CreateIndex(
                name: "IX_GoalTags_TagsId",
                table: "GoalTags",
                column: "TagsId");

            migrationBuilder.CreateIndex(
                name: "IX_GoalTasks_TasksId",
                table: "GoalTasks",
                column: "TasksId");

            // Rows stored before goals existed show the goals view expanded, as new preferences
            // do.
            migrationBuilder.AddColumn<bool>(
                name: "IsGoalsViewExpanded",
                table: "Preferences",
                type: "INTEGER",
                nullable: false,
                defaultValue: true);

            // Defaults to true like the main column, so current and backup values agree on rows
            // stored before this migration.
            migrationBuilder.AddColumn<bool>(
                name: "IsGoalsViewExpandedBackup",
                table: "Preferences",
                type: "INTEGER",
                nullable: false,
                defaultValue: true);

            // Every existing preferences row starts with status 0 for this field.
            migrationBuilder.AddColumn<int>(
                name: "IsGoalsViewExpandedSyncStatus",
                table: "Preferences",
                type: "INTEGER",
                nullable: false,
                defaultValue: 0);
        }
    }
}
