/*
 * Holds name-based inputs for creating a time entry: description, start time, optional project,
 * task, client, workspace and organization names, tag names and a billable flag.
 */
namespace Weldeza.Shared.Models.DTO
{
    public record CreateCliTimeEntryDto(
        string Description,
        DateTimeOffset Start,
        string? ProjectName,
        string? TaskName,
        string? ClientName,
        string? Workspace,
        string? Organization,
        IEnumerable<string> TagNames,
        bool? IsBillable)
    {
        /// <summary>
        /// Omitted names stay null and null tags become empty; isBillable defaults to false, but a
        /// caller can still pass null.
        /// </summary>
        public static CreateCliTimeEntryDto From(
            string description,
            DateTimeOffset start,
            string? projectName = null,
            string? taskName = null,
            string? clientName = null,
            string? workspace = null,
            string? organization = null,
            IEnumerable<string>? tags = null,
            bool? isBillable = false) =>
            new(description, start, projectName, taskName, clientName, workspace, organization, tags ?? Enumerable.Empty<string>(), isBillable);
    }
}
