/*
 * Carries a time entry as given on a command line, with project, task, client, workspace,
 * organization and tags named as text rather than by id; From fills any part left out.
 */
using System.Collections.Generic;
using System.Linq;

namespace Weldeza.Shared.Models
{
    public record CliTimeEntryDto(
        string Description,
        string ProjectName,
        string TaskName,
        string ClientName,
        string Workspace,
        string Organization,
        IEnumerable<string> TagNames,
        bool? IsBillable)
    {
        /// <summary>
        /// Tags default to an empty sequence, so TagNames is not null when built here. isBillable
        /// defaults to false rather than null, so a caller must pass null explicitly to leave
        /// billability unset.
        /// </summary>
        public static CliTimeEntryDto From(
            string description,
            string projectName = null,
            string taskName = null,
            string clientName = null,
            string workspace = null,
            string organization = null,
            IEnumerable<string> tags = null,
            bool? isBillable = false)
            => new(
                description,
                projectName,
                taskName,
                clientName,
                workspace,
                organization,
                tags ?? Enumerable.Empty<string>(),
                isBillable);
    }
}
