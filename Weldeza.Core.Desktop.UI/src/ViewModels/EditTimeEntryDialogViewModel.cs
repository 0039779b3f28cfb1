/*
 * Drives a dialog that edits one time entry or a group of entries, or creates a new one, on top of
 * a loaded EditableTimeEntryViewModel bound to the input entry. The constructor derives the title,
 * button text, error message and selectable date range from the input. Save creates the entry or
 * writes the deferred changes, marks closing as confirmed and pushes to the close stream.
 * CloseDialog also fires on Cancel or when the entry is deleted. Callers use TryCloseWithoutSaving
 * to decide whether the dialog may close; it prompts only when deferred changes are pending. The
 * entry binding lives until the view model deactivates.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using ReactiveUI;
using Weldeza.Core.Analytics;
using Weldeza.Core.Analytics.Events;
using Weldeza.Core.Desktop.UI.Navigation.DialogInteraction;
using Weldeza.Core.Desktop.UI.ViewModels.Base;
using Weldeza.Core.Desktop.UI.ViewModels.Controls;
using Weldeza.Shared;
using Weldeza.Shared.Analytics;
using Weldeza.Shared.Models.Analytics;
using Weldeza.Shared.Models.Extensions;
using TimeEntry = Weldeza.Shared.Models.TimeEntry;

namespace Weldeza.Core.Desktop.UI.ViewModels
{
    /// <summary>
    /// TimeEntryIds with more than one id switches the error message to the group variant.
    /// GroupSyncStatus, ForceRequiredFieldsWarning and AdditionalErrorMessage only shape that
    /// message, and TrackScreenVisitedEvent only controls analytics.
    /// </summary>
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
        /// <summary>
        /// Set after a successful save or once the user agrees to discard, so later close checks
        /// skip the prompt; nothing resets it.
        /// </summary>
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

        public EditTimeEntryDialogViewModel(
            IRootViewModel rootViewModel,
            IAnalyticsService analyticsService,
            EditTimeEntryDialogViewModelInput input)
        {
            ClickSource = input.ClickSource;
            IsAddNewTimeEntryMode = input.DialogMode == EditTimeEntryDialogMode.AddNewTimeEntry;

            EditableTimeEntry = rootViewModel.Load<EditableTimeEntryViewModel, EditableTimeEntryViewModel.Input>(
                new EditableTimeEntryViewModel.Input(EntityCreationOrigin.EditView));
            // A new entry exists only once saved, so its edits are always collected until then.
            EditableTimeEntry.DeferUpdates = input.DeferUpdates || IsAddNewTimeEntryMode;
            EditableTimeEntry.SetIdsForGroupEditing(input.TimeEntryIds);
            // The binding is kept so activation can dispose it. The title and error message are
            // computed after this point and read IsTimeEntryGroup and TimeEntry from the bound
            // view model.
            var timeEntryBinding = EditableTimeEntry.BindToTimeEntry(input.TimeEntryToEdit);

            DurationComboBox = rootViewModel.Load<DurationComboBoxViewModel>();
            DiscardUnsavedChangesDialog = new DiscardUnsavedChangesDialogInteraction();
            HideStartAndEndTimes = EditableTimeEntry.HideStartAndEndTimes;

            Title = getTitle(input);
            SaveButtonText = IsAddNewTimeEntryMode ? Resources.Create : Resources.Save;
            ErrorMessage = getErrorMessage(input);

            // A running entry cannot be moved to a future day.
            DisplayDateStart = DateTime.MinValue;
            DisplayDateEnd = input.TimeEntryToEdit.IsRunning ? DateTime.Today : DateTime.MaxValue;

            CancelDialog = new RelayCommand(() => closeDialog.OnNext(Unit.Default));
            // Cancel and deletion close the dialog without setting isClosingConfirmed, so a close
            // check after them can still show the discard prompt.
            CloseDialog = closeDialog.Merge(EditableTimeEntry.TimeEntryWasDeleted);
            Save = ReactiveCommand.CreateFromTask(save);

            this.WhenActivated(disposables =>
            {
                if (input.TrackScreenVisitedEvent)
                    analyticsService.Track(new ScreenVisitedEvent(AppScreen.EditTimeEntry));

                // Wrapping the binding's Dispose ties its lifetime to this activation's
                // disposables.
                Disposable.Create(timeEntryBinding.Dispose).DisposeWith(disposables);
            });
        }

        /// <summary>
        /// Creates the new entry or saves the collected changes, then closes without asking about
        /// unsaved changes.
        /// </summary>
        private async Task save()
        {
            if (IsAddNewTimeEntryMode)
                await EditableTimeEntry.CreateNewTimeEntry();
            else
                await EditableTimeEntry.SaveDeferredUpdate();

            // Set before signalling close, so the close check that follows lets the dialog go
            // without prompting.
            isClosingConfirmed = true;
            closeDialog.OnNext(Unit.Default);
        }

        /// <summary>
        /// Answers true when nothing deferred is pending or closing was already confirmed.
        /// Otherwise it shows the discard prompt, treats a null answer as false, and remembers a
        /// yes so later checks pass.
        /// </summary>
        public async Task<bool> TryCloseWithoutSaving()
        {
            if (!EditableTimeEntry.HasAnyDeferredUpdatesToSave())
                return true;

            if (isClosingConfirmed)
                return true;

            isClosingConfirmed = (await DiscardUnsavedChangesDialog.Handle()).GetValueOrDefault();
            return isClosingConfirmed;
        }

        /// <summary>
        /// For a group of 3 ids, the count 3 is formatted into EditingTimeEntryGroup. Any mode
        /// other than EditExistingTimeEntry gets the add-new title.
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

        /// <summary>
        /// Groups get only the group sync error or an empty string, and they ignore the additional
        /// message. For a single entry, a non-blank additional message comes first on its own line.
        /// A forced warning lists the input entry's missing fields; otherwise text appears only
        /// after a failed sync.
        /// </summary>
        private string getErrorMessage(EditTimeEntryDialogViewModelInput input)
        {
            if (input.TimeEntryIds.Length > 1)
                return input.GroupSyncStatus == SyncStatus.SyncFailed
                    ? Resources.GroupSyncErrorMessage
                    : "";

            var additionalMessageString = string.IsNullOrWhiteSpace(input.AdditionalErrorMessage)
                ? ""
                : input.AdditionalErrorMessage + Environment.NewLine;

            if(input.ForceRequiredFieldsWarning)
                return additionalMessageString + getFormattedRequiredFieldsMessage(
                        input.TimeEntryToEdit.GetNamesOfMissingRequiredFields()
                    );

            var missingRequiredFields = getFormattedRequiredFieldsMessage(
                EditableTimeEntry.TimeEntry.GetNamesOfMissingRequiredFields()
            );

            // The bound entry's missing fields take precedence; because the formatter returns null
            // when none are missing, ?? falls through to the last sync error and then to an empty
            // string.
            var syncFailedMessage = input.TimeEntryToEdit.SyncStatus != SyncStatus.SyncFailed
                ? ""
                : missingRequiredFields ?? input.TimeEntryToEdit.LastSyncErrorMessage ?? "";

            return additionalMessageString + syncFailedMessage;
        }

        /// <summary>
        /// Returns null for null or empty input. For example, "Project, Tags" becomes the localized
        /// prompt followed by ": Project, Tags.".
        /// </summary>
        internal static string getFormattedRequiredFieldsMessage(string requiredFields)
        {
            if (string.IsNullOrEmpty(requiredFields))
                return null;

            return Resources.PleaseFillInAllRequiredFieldsToSync + ": " + requiredFields + ".";
        }
    }
}
