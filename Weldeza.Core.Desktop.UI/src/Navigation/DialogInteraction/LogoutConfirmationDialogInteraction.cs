/*
 * Builds the confirmation shown before logging out with unsynced data. The unsynced entity counts
 * become one phrase listing each kind with a non-zero count, which is followed by a blank line and
 * the logout message. The primary button offers to try syncing and the secondary button logs out.
 */
using System.Linq;
using Weldeza.Shared;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Models.Sync;

namespace Weldeza.Core.Desktop.UI.Navigation.DialogInteraction
{
    public sealed class LogoutConfirmationDialogInteraction : ViewModelInteraction<SimpleDialogViewModel, EntitiesCount, bool?>
    {
        public LogoutConfirmationDialogInteraction()
            : base(getViewModel)
        {
        }

        private static SimpleDialogViewModel getViewModel(EntitiesCount unsyncedEntities)
        {
            return new SimpleDialogViewModel(
                Resources.YouHaveUnsyncedEntries,
                getUnsyncedEntitiesMessage(unsyncedEntities) + "\n\n" +
                Resources.LogOutConfirmationMessage,
                Resources.NoTrySyncing,
                SecondaryButtonText: Resources.LogMeOut);
        }

        /// <summary>
        /// Makes one part per entity kind in a fixed order (time entries, projects, tasks, clients,
        /// tags), drops the empty parts for zero counts, and joins the rest with the Join extension
        /// using ", " and the localized And word as separators. With 2 time entries, 1 project and
        /// nothing else, the parts left are "2 " plus the time-entry plural and "1 " plus the
        /// project singular.
        /// </summary>
        private static string getUnsyncedEntitiesMessage(EntitiesCount unsyncedCount)
            => new[]
            {
                getEntityCountMessagePart(unsyncedCount.TimeEntries, Resources.TimeEntrySingular, Resources.TimeEntryPlural),
                getEntityCountMessagePart(unsyncedCount.Projects, Resources.ProjectSingular, Resources.ProjectPlural),
                getEntityCountMessagePart(unsyncedCount.Tasks, Resources.TaskSingular, Resources.TaskPlural),
                getEntityCountMessagePart(unsyncedCount.Clients, Resources.ClientSingular, Resources.ClientPlural),
                getEntityCountMessagePart(unsyncedCount.Tags, Resources.TagSingular, Resources.TagPlural)
            }
            .WhereNotNullOrEmpty()
            .Join(", ", " " + Resources.And + " ");

        /// <summary>
        /// A count of zero gives an empty string, which the caller filters out; exactly 1 uses the
        /// singular word, and any other value, negatives included, uses the plural.
        /// </summary>
        private static string getEntityCountMessagePart(long count, string singular, string plural)
            => count switch
            {
                0 => "",
                1 => $"{count} {singular}",
                _ => $"{count} {plural}"
            };
    }
}
