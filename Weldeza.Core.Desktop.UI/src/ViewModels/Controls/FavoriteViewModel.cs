/*
 * Wraps one Favorite so it can be shown and acted on. The constructor copies the display values
 * out of it and builds two commands. Start reads the user's start/stop input mode preference. In
 * manual mode it builds an unsaved time entry from the favorite and raises the edit dialog
 * interaction in add mode; otherwise it creates a running time entry at the current time through
 * the interactor factory. RemoveFavorite deletes the favorite by its local id, and
 * GetFormattedDescription adds project, task and client text inside a colour markup tag.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive;
using System.Text;
using System.Threading.Tasks;
using ReactiveUI;
using Weldeza.Shared.Models;
using Weldeza.Shared.Extensions;
using Weldeza.Core.Desktop.UI.ViewModels.Base;
using Weldeza.Shared;
using Weldeza.Core.Desktop.UI.Navigation.DialogInteraction;
using Weldeza.Shared.Models.DTO;
using Weldeza.Shared.Models.Interfaces;
using Weldeza.Shared.Models.Analytics;
using Weldeza.Shared.Models.Settings;
using Weldeza.Core.Interactors;

namespace Weldeza.Core.Desktop.UI.ViewModels.Controls
{
    public class FavoriteViewModel : ReactiveObject
    {
        private readonly IInteractorFactory interactorFactory;
        private readonly ITimeService timeService;
        private readonly Favorite favorite;

        public string ProjectColor { get; }
        public SyncStatus SyncStatus { get; }
        public string LastSyncErrorMessage { get; }
        public bool IsPublic { get; }
        public bool CanRemove { get; }

        public ReactiveCommand<Unit, Unit> RemoveFavorite { get; }
        public ReactiveCommand<TimeEntryStartOrigin, Unit> Start { get; }

        public ViewModelInteraction<EditTimeEntryDialogViewModel, EditTimeEntryDialogViewModelInput> OpenEditTimeEntryDialog { get; }

        public FavoriteViewModel(
            IRootViewModel rootViewModel,
            IInteractorFactory interactorFactory,
            ITimeService timeService,
            Favorite favorite
        )
        {
            this.interactorFactory = interactorFactory;
            this.timeService = timeService;
            this.favorite = favorite;

            // A favorite whose Project is not loaded gets a fixed default colour string, so
            // ProjectColor is never null.
            ProjectColor = favorite.Project?.Color ?? "#B5BCC0";
            LastSyncErrorMessage = favorite.LastSyncErrorMessage ?? "";
            SyncStatus = favorite.SyncStatus;
            IsPublic = favorite.IsPublic;
            // Private favorites can always be removed. Public ones can be removed only when their
            // permission list holds Remove; for example, IsPublic false gives true whatever
            // Permissions contains.
            CanRemove = !IsPublic || favorite.Permissions.Contains(FavoritePermission.Remove);

            RemoveFavorite = ReactiveCommand.CreateFromTask(removeFavorite);
            Start = ReactiveCommand.CreateFromTask<TimeEntryStartOrigin>(start);

            OpenEditTimeEntryDialog = rootViewModel.CreateInteraction<EditTimeEntryDialogViewModel, EditTimeEntryDialogViewModelInput>();
        }

        public string GetFormattedDescription(Color projectColor)
        {
            var projectText = getFullProjectText();

            // Without project text the description is returned bare, with no markup tag.
            if (string.IsNullOrWhiteSpace(projectText))
                return favorite.Description;

            // For example, description "Docs" with project text "Site : Copy • Acme" gives "Docs
            // [c=<hex>] • Site : Copy • Acme[/c]".
            return $"{favorite.Description} [c={projectColor.ToHexString()}] • {projectText}[/c]";
        }

        private string getFullProjectText()
        {
            // Without a project id no suffix is built, even when TaskId is set.
            if (favorite.ProjectId.HasValue == false)
                return "";

            var sb = new StringBuilder();

            sb.Append(favorite.Project?.Name ?? "");
            // The task part depends on TaskId, not on Task being loaded, so a missing Task object
            // still yields " : " followed by an empty name.
            if (favorite.TaskId.HasValue)
                sb.Append($" : {favorite.Task?.Name ?? ""}");

            var clientName = favorite.Project?.Client?.Name;
            // The client name comes through the project, so a favorite without a loaded project
            // never shows a client.
            if (!string.IsNullOrEmpty(clientName))
                sb.Append($" • {clientName}");

            return sb.ToString();
        }

        private async Task removeFavorite()
        {
            // The delete goes by the local id, not a server id, and passes a one-element array.
            await interactorFactory.Favorites.Delete(new[] { favorite.Id }, EntityIdType.Local).Execute();
        }

        private async Task start(TimeEntryStartOrigin origin)
        {
            var inputMode = await getStartStopInputMode();

            if (inputMode == TimeEntryStartStopInputMode.Manual)
            {
                var timeEntry = getTimeEntryForManualMode();

                var input = new EditTimeEntryDialogViewModelInput(
                    TimeEntryToEdit: timeEntry,
                    TimeEntryIds: Array.Empty<long>(),
                    ClickSource: EditTimeEntryUiElement.Description,
                    DialogMode: EditTimeEntryDialogMode.AddNewTimeEntry);

                // The dialog result is not awaited, so start completes once the interaction is
                // subscribed rather than when the dialog closes.
                OpenEditTimeEntryDialog.Handle(input).Subscribe();
                return;
            }

            await interactorFactory.TimeEntries.Create(
                CreateTimeEntryDto.From(description: favorite.Description,
                    start: timeService.CurrentDateTime,
                    workspaceId: favorite.WorkspaceId,
                    projectId: favorite.ProjectId,
                    taskId: favorite.TaskId,
                    tagsIds: favorite.TagsIds,
                    isBillable: favorite.IsBillable),
                origin,
                false
            ).Execute();
        }

        private async Task<TimeEntryStartStopInputMode> getStartStopInputMode()
        {
            // The preference is read once on each start, so a changed input mode takes effect on
            // the next start.
            return await interactorFactory.Preferences.Get().Execute()
                .Select(p => p.TimeEntryStartStopInputMode);
        }

        /// <summary>
        /// The entry is built in memory only and is handed to the dialog. It has no server id,
        /// long.MinValue ids and zero duration. Its at value is rounded down to the minute, while
        /// start keeps the exact current time.
        /// </summary>
        private TimeEntry getTimeEntryForManualMode()
            => new TimeEntry(
                id: long.MinValue,
                serverId: null,
                at: timeService.CurrentDateTime.RoundDownToMinute(),
                description: favorite.Description,
                start: timeService.CurrentDateTime,
                duration: 0,
                isBillable: favorite.IsBillable,
                workspaceId: favorite.WorkspaceId,
                workspace: favorite.Workspace,
                projectId: favorite.ProjectId,
                project: favorite.Project,
                taskId: favorite.TaskId,
                task: favorite.Task,
                userServerId: long.MinValue,
                tagsIds: favorite.TagsIds,
                tags: favorite.Tags,
                invitees: Array.Empty<UserAccount>(),
                isInaccessible: false,
                isDeleted: false,
                serverDeletedAt: null,
                syncStatus: SyncStatus.InSync,
                lastSyncErrorMessage: null);
    }
}
