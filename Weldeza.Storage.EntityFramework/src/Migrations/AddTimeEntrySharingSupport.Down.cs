/*
 * Rolls the time-entry sharing schema back: it drops the invitation, invitee and tag tables first,
 * then the user-account and group tables, and finally removes the user-related columns from
 * Workspaces and TimeEntries.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#nullable disable

namespace Weldeza.Storage.EntityFramework.Migrations
{
    public partial class AddTimeEntrySharingSupport : Migration
    {
        /// <summary>
        /// Entity Framework Core calls Down when the database is migrated back to a migration
        /// earlier than this one.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The invitation tag and invitee tables are dropped before SharedTimeEntryInvitations,
            // the table their names tie them to.
            migrationBuilder.DropTable(
                name: "SharedTimeEntryInvitationTags");

            migrationBuilder.DropTable(
                name: "SharedTimeEntryInvitees");

            migrationBuilder.DropTable(
                name: "TimeEntryInvitees");

            migrationBuilder.DropTable(
                name: "SharedTimeEntryInvitations");

            // The user and group tables go last among the tables, links before what they link.
            migrationBuilder.DropTable(
                name: "UserAccountGroupUserAccounts");

            migrationBuilder.DropTable(
                name: "WorkspaceUserAccountGroups");

            migrationBuilder.DropTable(
                name: "WorkspaceUserAccounts");

            migrationBuilder.DropTable(
                name: "UserAccountGroups");

            migrationBuilder.DropTable(
                name: "UserAccounts");

            // Column removals come after every table drop; each one only touches an existing
            // table.
            migrationBuilder.DropColumn(
                name: "UsersLastFetchedAt",
                table: "Workspaces");

            migrationBuilder.DropColumn(
                name: "ReferencesUnknownUsers",
                table: "TimeEntries");

            // The four TimeEntries columns are dropped one at a time.
            migrationBuilder.DropColumn(
                name: "SharedWithServerUserIds",
                table: "TimeEntries");

            migrationBuilder.DropColumn(
                name: "SharedWithServerUserIdsBackup",
                table: "TimeEntries");

            migrationBuilder.DropColumn(
                name: "SharedWithServerUserIdsSyncStatus",
                table: "TimeEntries");
        }
    }
}
