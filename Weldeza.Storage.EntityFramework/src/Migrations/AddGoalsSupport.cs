/*
 * Undoes the goals migration by dropping the Goals table and its three link tables, then removing
 * the three goals-view columns from Preferences.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Weldeza.Storage.EntityFramework.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(WeldezaDatabase))]
    [Migration("20240807062228_AddGoalsSupport")]
    public partial class AddGoalsSupport : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The link tables are dropped before Goals, so any foreign keys they hold to Goals are
            // already gone when Goals is dropped.
            migrationBuilder.DropTable(
                name: "GoalProjects");

            migrationBuilder.DropTable(
                name: "GoalTags");

            migrationBuilder.DropTable(
                name: "GoalTasks");

            migrationBuilder.DropTable(
                name: "Goals");

            // DropColumn removes one column per call, so each of the three goals-view columns
            // needs its own operation.
            migrationBuilder.DropColumn(
                name: "IsGoalsViewExpanded",
                table: "Preferences");

            migrationBuilder.DropColumn(
                name: "IsGoalsViewExpandedBackup",
                table: "Preferences");

            migrationBuilder.DropColumn(
                name: "IsGoalsViewExpandedSyncStatus",
                table: "Preferences");
        }
    }
}
