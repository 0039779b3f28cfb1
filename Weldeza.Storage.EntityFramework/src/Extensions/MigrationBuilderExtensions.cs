/*
 * Migration helpers that run raw SQL against the AppData and CalendarTimeEntrySuggestionResponses
 * tables. They delete a key, change a value only where it still equals an expected one, and remove
 * duplicate suggestion responses.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Weldeza.Shared.Models;


namespace Weldeza.Storage.EntityFramework.Extensions
{
    internal static class MigrationBuilderExtensions
    {
        public static void DeleteAppDataKey(this MigrationBuilder migrationBuilder, AppDataKey appDataKey)
        {
            migrationBuilder.Sql($@"DELETE FROM AppData WHERE Key='{appDataKey}'");
        }

        public static void DeleteAppDataKey(this MigrationBuilder migrationBuilder, string key)
        {
            migrationBuilder.Sql($@"DELETE FROM AppData WHERE Key='{escapeSqlLiteral(key)}'");
        }

        public static void UpdateAppDataValueForKey(this MigrationBuilder migrationBuilder,
            AppDataKey appDataKey,
            string currentValue,
            string newValue)
        {
            // The condition on the current value leaves the row untouched when the stored value
            // differs.
            var sql = $@"
            UPDATE AppData
            SET Value = '{escapeSqlLiteral(newValue)}'
            WHERE Key = '{appDataKey}' AND Value = '{escapeSqlLiteral(currentValue)}';
        ";
            migrationBuilder.Sql(sql);
        }
        
        public static void RemoveDuplicatesFromCalendarSuggestionsResponses(this MigrationBuilder migrationBuilder)
        {
            // Keeps the lowest Id in each group with equal Accepted, Title, StartTime and
            // Duration; if rows 4 and 9 are identical, row 9 is deleted.
            var sql =
                "DELETE FROM CalendarTimeEntrySuggestionResponses\nWHERE Id NOT IN (\n    SELECT MIN(Id)\n    FROM CalendarTimeEntrySuggestionResponses\n    GROUP BY Accepted, Title, StartTime, Duration\n)";

            migrationBuilder.Sql(sql);
        }

        /// <summary>
        /// Doubles each single quote so the value stays one SQL literal: it's becomes it''s.
        /// </summary>
        private static string escapeSqlLiteral(string value)
            => value?.Replace("'", "''");
    }
}
