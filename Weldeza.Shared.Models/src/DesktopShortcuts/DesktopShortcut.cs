/*
 * Record describing a desktop shortcut as a kind plus an optional time entry payload.
 * FromTimeEntry builds a Session shortcut around a new time entry DTO made from the given fields.
 * FromType gives a shortcut of any kind with no time entry.
 */
using System.Collections.Generic;
using System.Linq;
using Weldeza.Shared;

namespace Weldeza.Shared.Models.DesktopShortcuts
{
    public record DesktopShortcut(
        CliTimeEntryDto TimeEntry,
        DesktopShortcutType Type)
    {
        public static DesktopShortcut FromTimeEntry(
            string description,
            string projectName = null,
            string taskName = null,
            string clientName = null,
            string workspace = null,
            string organization = null,
            IEnumerable<string> tags = null,
            bool? isBillable = false)
        {
            // Null tags become an empty sequence, so entries built here never carry null tags.
            var timeEntry = new CliTimeEntryDto(
                description,
                projectName,
                taskName,
                clientName,
                workspace,
                organization,
                tags ?? Enumerable.Empty<string>(),
                isBillable);

            return new DesktopShortcut(timeEntry, DesktopShortcutType.Session);
        }

        /// <summary>
        /// TimeEntry is null in shortcuts made here, so readers must check it before using entry
        /// fields.
        /// </summary>
        public static DesktopShortcut FromType(DesktopShortcutType type)
            => new DesktopShortcut(null, type);
    }
}
