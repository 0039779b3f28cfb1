/*
 * Writes a workspace's time entries to a CSV file: the base class selects and orders the entries,
 * and each becomes one line under a fixed, unquoted header. Every field is wrapped in double
 * quotes with inner quotes doubled, so commas and quotes inside values stay in their column.
 */
using System.Collections.Immutable;
using System.IO.Abstractions;
using System.Linq;
using System.Threading.Tasks;
using Weldeza.Storage.Queries;
using Weldeza.Shared;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.DTO;

namespace Weldeza.Core.Services.DataManagement
{
    public class CsvExportService : DataExportService, IExportService
    {
        private readonly IFileSystem fileSystem;

        public CsvExportService(IDatabaseQueryFactory databaseQueryFactory, IFileSystem fileSystem)
            : base(databaseQueryFactory)
        {
            this.fileSystem = fileSystem;
        }

        public async System.Threading.Tasks.Task Export(string fileName, ExportOptions options)
        {
            var timeEntries = await GetExportedTimeEntries(options);
            // The user is read once, and its email is repeated on every line.
            var user = await DatabaseQueryFactory.User.Get().Execute();

            var lines = new[] { "Email,Client,Project,Task,Description,Billable,Start date,Start time,End date,End time,Duration,Tags" }.ToList();
            lines.AddRange(timeEntries.Select(te => toCsvLine(te, user)));

            // The header and entry lines are written in one call, which replaces any file already
            // at that path.
            fileSystem.File.WriteAllLines(fileName, lines);
        }

        private static string toCsvLine(ExportTimeEntryDto timeEntry, User user)
        {
            var values = new[]
            {
                user?.Email is Email email ? (string)email : null,
                timeEntry.ClientName,
                timeEntry.ProjectName,
                timeEntry.TaskName,
                timeEntry.Description,
                timeEntry.IsBillable ? "Yes" : "No",
                timeEntry.StartDate,
                timeEntry.StartTime,
                timeEntry.EndDate,
                timeEntry.EndTime,
                timeEntry.Duration,
                normalize(timeEntry.TagNames)
            };

            return values
                .Select(normalize)
                .Join(",");
        }

        /// <summary>
        /// A null value becomes an empty quoted field; for example, the text a"b becomes "a""b".
        /// </summary>
        private static string normalize(string text) => $"\"{text?.Replace("\"", "\"\"")}\"";

        /// <summary>
        /// Tags are joined with plain commas here and quoted afterwards by the other overload, so
        /// tags a and b end up as the single field "a,b".
        /// </summary>
        private static string normalize(string[] tags) => tags.None()
            ? ""
            : tags.Join(",");
    }
}
