using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using ReactiveUI;
using Weldeza.Core.Desktop.UI.Navigation.DialogInteraction;
using Weldeza.Core.Desktop.UI.ViewModels.Base;
using Weldeza.Core.Desktop.UI.ViewModels.Controls;
using Weldeza.Shared;
using Weldeza.Shared.Models.Extensions;
using TimeEntry = Weldeza.Shared.Models.TimeEntry;

namespace Weldeza.Core.Desktop.UI.ViewModels
{
    public record EditTimeEntryDialogViewModelInput(
        TimeEntry TimeEntryToEdit,
        long[] TimeEntryIds,
        bool DeferUpdates = false,
        EditTimeEntryUiElement ClickSource = EditTimeEntryUiElement.Description,
        EditTimeEntryDialogMode DialogMode = EditTimeEntryDialogMode.EditExistingTimeEntry,
        bool TrackScreenVisitedEvent = true,
        SyncStatus? GroupSyncStatus = null,
        bool ForceRequiredFieldsWarning = false,
        string? AdditionalErrorMessage = null
    );

    public class EditTimeEntryDialogViewModel : ILoadableViewModel<EditTimeEntryDialogViewModelInput>, IActivatableViewModel
    {
        private readonly Subject<Unit> closeDialog = new();
        private bool isClosingConfirmed = false;

        public ViewModelActivator Activator { get; } = new();
        public EditableTimeEntryViewModel EditableTimeEntry { get; }
        public DurationComboBoxViewModel DurationComboBox { get; }
        public ReactiveCommand<Unit, Unit> Save { get; }
        public IObservable<Unit> CloseDialog { get; }
        public DiscardUnsavedChangesDialogInteraction DiscardUnsavedChangesDialog { get; }
        public string Title { get; }
        public string SaveButtonText { get; }
        public string ErrorMessage { get; }
        public EditTimeEntryUiElement ClickSource { get; }
        public bool IsAddNewTimeEntryMode { get; }
        public DateTime DisplayDateStart { get; }
        public DateTime DisplayDateEnd { get; }
        public RelayCommand CancelDialog { get; }
        public IObservable<bool> HideStartAndEndTimes { get; }

        /// <summary>
        /// Returns true when closing may proceed. Once the user confirms discarding, later calls
        /// return true without asking again.
        /// </summary>
        public async Task<bool> TryCloseWithoutSaving()
        {
            if (!EditableTimeEntry.HasAnyDeferredUpdatesToSave())
                return true;

            if (isClosingConfirmed)
                return true;

            // A null dialog result counts as declining, so the dialog stays open.
            isClosingConfirmed = (await DiscardUnsavedChangesDialog.Handle()).GetValueOrDefault();
            return isClosingConfirmed;
        }

        /// <summary>
        /// Only the edit mode of a group shows the id count; every other mode gets the add-new
        /// title.
        /// </summary>
        private string getTitle(EditTimeEntryDialogViewModelInput input)
            => input.DialogMode switch
            {
                EditTimeEntryDialogMode.EditExistingTimeEntry when EditableTimeEntry.IsTimeEntryGroup =>
                    string.Format(Resources.EditingTimeEntryGroup, input.TimeEntryIds.Length),
                EditTimeEntryDialogMode.EditExistingTimeEntry =>
                    Resources.Edit,
                _ =>
                    Resources.AddNewTimeEntry,
            };

        private string getErrorMessage(EditTimeEntryDialogViewModelInput input)
        {
            // Groups show only the group sync error; per-entry messages, the additional message
            // and required-field hints are skipped for more than one id.
            if (input.TimeEntryIds.Length > 1)
                return input.GroupSyncStatus == SyncStatus.SyncFailed
                    ? Resources.GroupSyncErrorMessage
                    : "";

            var additionalMessageString = string.IsNullOrWhiteSpace(input.AdditionalErrorMessage)
                ? ""
                : input.AdditionalErrorMessage + Environment.NewLine;

            // When forced, missing fields are read from the input entry as passed in, not from the
            // editable copy, and the sync status is ignored.
            if(input.ForceRequiredFieldsWarning)
                return additionalMessageString + getFormattedRequiredFieldsMessage(
                        input.TimeEntryToEdit.GetNamesOfMissingRequiredFields()
                    );

            var missingRequiredFields = getFormattedRequiredFieldsMessage(
                EditableTimeEntry.TimeEntry.GetNamesOfMissingRequiredFields()
            );

            // A null from the formatter (no missing fields) falls through to the last sync error;
            // an empty string would not, so the formatter must keep returning null rather than "".
            var syncFailedMessage = input.TimeEntryToEdit.SyncStatus != SyncStatus.SyncFailed
                ? ""
                : missingRequiredFields ?? input.TimeEntryToEdit.LastSyncErrorMessage ?? "";

            return additionalMessageString + syncFailedMessage;
        }

        /// <summary>
        /// Returns null, not an empty string, when nothing is missing; callers rely on that for
        /// null-coalescing. For "Project, Tags" the result is the resource text followed by ":
        /// Project, Tags.".
        /// </summary>
        internal static string getFormattedRequiredFieldsMessage(string requiredFields)
        {
            if (string.IsNullOrEmpty(requiredFields))
                return null;

            return Resources.PleaseFillInAllRequiredFieldsToSync + ": " + requiredFields + ".";
        }
    }
}
