/*
 * Creates, within the AddTimeEntrySharingSupport migration, two join tables that link user
 * accounts to shared time-entry invitations and to time entries. Each table holds only a pair of
 * foreign keys, and that pair is its composite primary key. The referenced tables must already
 * exist when these statements execute, or the foreign keys cannot be created.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Weldeza.Storage.EntityFramework;

#nullable disable

namespace Weldeza.Storage.EntityFramework.Migrations
{
    public partial class AddTimeEntrySharingSupport : Migration
    {
        /// <summary>
        /// The invitee link tables of time entries and of shared invitations, both pointing at
        /// UserAccounts.
        /// </summary>
        private static void createInviteesTables(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.CreateTable(
                name: "SharedTimeEntryInvitees",
                columns: table => new
                {
                    InviteesId = table.Column<long>(type: "integer", nullable: false),
                    SharedTimeEntryInvitationId = table.Column<long>(type: "integer", nullable: false)
                },
                constraints: table =>
                {
                    // The composite key lets a given account appear on a given invitation only
                    // once; inserting the same pair again is rejected.
                    table.PrimaryKey("PK_SharedTimeEntryInvitees", x => new { x.InviteesId, x.SharedTimeEntryInvitationId });
                    // Cascade means deleting an invitation also deletes all its invitee rows, so
                    // no link is left pointing at a missing invitation.
                    table.ForeignKey(
                        name: "FK_SharedTimeEntryInvitees_SharedTimeEntryInvitations_SharedTimeEntryInvitationId",
                        column: x => x.SharedTimeEntryInvitationId,
                        principalTable: "SharedTimeEntryInvitations",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Deleting a user account likewise removes every invitation link for that
                    // account.
                    table.ForeignKey(
                        name: "FK_SharedTimeEntryInvitees_UserAccounts_InviteesId",
                        column: x => x.InviteesId,
                        principalTable: "UserAccounts",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "TimeEntryInvitees",
                columns: table => new
                {
                    InviteesId = table.Column<long>(type: "integer", nullable: false),
                    TimeEntryId = table.Column<long>(type: "integer", nullable: false)
                },
                constraints: table =>
                {
                    // Same rule as the invitation table: one row per account and time entry pair.
                    table.PrimaryKey("PK_TimeEntryInvitees", x => new { x.InviteesId, x.TimeEntryId });
                    // Deleting a time entry removes its invitee rows along with it.
                    table.ForeignKey(
                        name: "FK_TimeEntryInvitees_TimeEntries_TimeEntryId",
                        column: x => x.TimeEntryId,
                        principalTable: "TimeEntries",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Deleting an account also removes its time-entry links, matching the
                    // invitation table.
                    table.ForeignKey(
                        name: "FK_TimeEntryInvitees_UserAccounts_InviteesId",
                        column: x => x.InviteesId,
                        principalTable: "UserAccounts",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });
        }
    }
}
