/*
 * A view model for a window that exports time entries of one workspace, within a date range, to
 * CSV or JSON, and imports a file into the selected workspace. The constructor builds a workspace
 * stream that skips empty lists, and it creates the two commands. Activation then subscribes to
 * data so that the multiple-workspaces flag, the first selected workspace and the default date
 * range come from stored workspaces and time entries. Export asks the view for a path through
 * SaveExportDialog, builds ExportOptions from the bound properties, runs the data management
 * interactor and shows a result dialog. Import does the same with ImportFileName.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Weldeza.Core.Desktop.UI.Navigation.DialogInteraction;
using Weldeza.Core.Desktop.UI.ViewModels.Base;
using Weldeza.Core.Interactors;
using Weldeza.Core.Services.DataManagement;
using Weldeza.Shared;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Models;
using Resources = Weldeza.Shared.Resources;

namespace Weldeza.Core.Desktop.UI.ViewModels
{
    public class ExportImportWindowViewModel : ReactiveObject, ILoadableViewModel, IActivatableViewModel
    {
        private readonly IInteractorFactory interactorFactory;
        private readonly ISchedulerProvider schedulerProvider;
        /// <summary>
        /// Starts as false so the view gets a value before any workspace list arrives; onActivated
        /// feeds it from Workspaces.
        /// </summary>
        private readonly BehaviorSubject<bool> hasMultipleWorkspaces = new(false);

        public Interaction<SaveFileDialogOptions, string> SaveExportDialog { get; } = new();
        public ExportImportResultDialogInteraction ExportImportResultDialog { get; } = new();

        public IObservable<ImmutableList<Workspace>> Workspaces { get; private set; }

        [Reactive]
        public Workspace SelectedWorkspace { get; set; }

        public IObservable<bool> HasMultipleWorkspaces { get; }

        [Reactive]
        public DateTime FromDate { get; set; }

        [Reactive]
        public DateTime ToDate { get; set; }

        [Reactive]
        public bool IncludeUnsyncedTimeEntriesOnly { get; set; }

        [Reactive]
        public bool IncludeConfigurationData { get; set; }

        [Reactive]
        public string ImportFileName { get; set; }

        [Reactive]
        public DateTime? DisplayFromDate { get; set; }

        [Reactive]
        public DateTime? DisplayToDate { get; set; }

        public ReactiveCommand<Unit, Unit> Export { get; }

        public ReactiveCommand<Unit, Unit> Import { get; }

        [Reactive]
        public ExportImportFormat Format { get; set; }

        public ExportImportFormatViewModel[] AvailableExportFormatViewModels { get; }

        public ViewModelActivator Activator { get; } = new();

        public ExportImportWindowViewModel(IInteractorFactory interactorFactory, ISchedulerProvider schedulerProvider)
        {
            this.interactorFactory = interactorFactory;
            this.schedulerProvider = schedulerProvider;

            // Empty lists are dropped, so the first-workspace selection in onActivated waits for a
            // list that has at least one entry.
            Workspaces = interactorFactory.Workspaces.ObserveChanges(true)
                                          .Execute()
                                          .Where(workspaces => workspaces.Count > 0)
                                          .ObserveOn(schedulerProvider.MainScheduler);

            HasMultipleWorkspaces = hasMultipleWorkspaces
                .ObserveOn(schedulerProvider.MainScheduler);

            Export = ReactiveCommand.CreateFromTask(export);
            Import = ReactiveCommand.CreateFromTask(import);

            FromDate = DateTime.Today;
            ToDate = DateTime.Today;
            Format = ExportImportFormat.Csv;

            // One entry per enum value, so any new format also needs a case in both switch helpers
            // below, or export throws NotSupportedException.
            AvailableExportFormatViewModels = Enum.GetValues<ExportImportFormat>()
                .Select(format => new ExportImportFormatViewModel(format)).ToArray();

            // Everything in onActivated is disposed when the view deactivates, and it is set up
            // again on the next activation.
            this.WhenActivated(onActivated);
        }

        private void onActivated(CompositeDisposable disposables)
        {
            Workspaces
                .Select(workspaces => workspaces.Count > 1)
                .Subscribe(hasMultipleWorkspaces)
                .DisposeWith(disposables);

            // Take(1) sets the selection only from the first non-empty list, so later workspace
            // updates do not overwrite a choice the user made.
            Workspaces
                .Take(1)
                .Select(workspaces => workspaces.FirstOrDefault())
                .WhereNotNull()
                .ObserveOn(schedulerProvider.MainScheduler)
                .Subscribe(workspace => SelectedWorkspace = workspace)
                .DisposeWith(disposables);

            interactorFactory.TimeEntries.ObserveAllTimeEntriesVisibleToUser(false).Execute()
                .ObserveOn(schedulerProvider.MainScheduler)
                .Subscribe(updateDateRange)
                .DisposeWith(disposables);

            // WhenAnyValue also emits the current value on subscription, so the flag is cleared on
            // every activation as well as on every format change.
            this.WhenAnyValue(vm => vm.Format)
                .Subscribe(_ => IncludeConfigurationData = false)
                .DisposeWith(disposables);
        }

        private void updateDateRange(IEnumerable<TimeEntry> timeEntries)
        {
            // With no time entries, the dates keep the constructor's default of today and the
            // display dates stay null.
            if (timeEntries.None()) return;

            var firstTimeEntry = timeEntries.MinBy(te => te.Start);
            var lastTimeEntry = timeEntries.MaxBy(te => te.Start);

            if (firstTimeEntry is null || lastTimeEntry is null) return;

            // The range spans the earliest and latest start dates in local time; for example,
            // entries starting on local 3 March at 09:00 and 7 March at 18:00 give FromDate 3
            // March and ToDate 7 March.
            var firstDate = firstTimeEntry.Start.LocalDateTime.Date;
            var lastDate = lastTimeEntry.Start.LocalDateTime.Date;

            FromDate = firstDate;
            ToDate = lastDate;
            DisplayFromDate = firstDate;
            DisplayToDate = lastDate;
        }

        private async Task export()
        {
            // The suggested file name uses the extension of the currently selected format, for
            // example "Weldeza Time Entries.csv" for CSV.
            var filename = $"Weldeza Time Entries.{getExportFileExtension(Format)}";
            var options = new SaveFileDialogOptions(filename, getExportFileFilter(Format));
            var path = await SaveExportDialog.Handle(options);

            // A null path from the dialog ends the export without running the interactor or
            // showing a result.
            if (path is null) return;

            // FromDate is widened with ToStartOfDay and ToDate with ToEndOfDay, and both are then
            // converted to UTC, so the interactor receives a UTC DateRange.
            var startDate = DateTimeExtensions.ToStartOfDay(FromDate).ToUniversalTime();
            var endDate = DateTimeExtensions.ToEndOfDay(ToDate).ToUniversalTime();
            // SelectedWorkspace is set only once a non-empty workspace list has arrived; until
            // then this dereference has no workspace to read.
            var exportOptions = new ExportOptions(
                SelectedWorkspace.Id,
                IncludeUnsyncedTimeEntriesOnly,
                IncludeConfigurationData,
                new DateRange(startDate, endDate),
                Format);

            var result = await interactorFactory.DataManagement.Export(path, exportOptions).Execute();
            await ExportImportResultDialog.Handle(getExportResultDialog(result));
        }

        private async Task import()
        {
            // A blank or whitespace-only file name returns without calling the interactor or
            // showing any dialog.
            if (string.IsNullOrWhiteSpace(ImportFileName)) return;

            var result = await interactorFactory.DataManagement.Import(ImportFileName, SelectedWorkspace.Id).Execute();
            await ExportImportResultDialog.Handle(getImportResultDialog(result));
        }

        /// <summary>
        /// Only Csv and Json map to an extension; any other enum value throws before the save
        /// dialog is shown.
        /// </summary>
        private static string getExportFileExtension(ExportImportFormat format)
            => format switch {
                ExportImportFormat.Csv => "csv",
                ExportImportFormat.Json => "json",
                _ => throw new NotSupportedException($"Unknown export format: {format}")
            };

        private static string getExportFileFilter(ExportImportFormat format)
            => format switch {
                ExportImportFormat.Csv => Resources.CsvFileFilter,
                ExportImportFormat.Json => Resources.JsonFileFilter,
                _ => throw new NotSupportedException($"Unknown export format: {format}")
            };

        /// <summary>
        /// Every export failure gets the same generic title and message, whatever ExportFailure
        /// value it carries.
        /// </summary>
        internal static (string title, string message) getExportResultDialog(Result<Unit, ExportFailure> result)
            => result.IsSuccess
                ? (Resources.ExportSuccessfulTitle, Resources.ExportSuccessfulMessage)
                : (Resources.ExportFailedTitle, Resources.ExportFailedMessage);

        internal static (string title, string message) getImportResultDialog(Result<Unit, ImportFailure> result)
        {
            if (result.IsSuccess)
                return (Resources.ImportSuccessfulTitle, Resources.ImportSuccessfulMessage);

            // Only two failure kinds get their own message; every other ImportFailure falls back
            // to the generic failed message under the same failed title.
            var message = result.Error switch
            {
                ImportFailure.ZeroRecordsFound => Resources.ImportNoRecordsFoundMessage,
                ImportFailure.FreePlanTasksNotSupported => Resources.ImportFreePlanDoesNotIncludeTasksMessage,
                _ => Resources.ImportFailedMessage
            };

            return (Resources.ImportFailedTitle, message);
        }

        public record ExportImportFormatViewModel(ExportImportFormat Format)
        {
            /// <summary>
            /// The label is the enum name in upper case, so Csv shows as "CSV" and Json as "JSON".
            /// </summary>
            public string Text => Format.ToString().ToUpperInvariant();
        }
    }
}
