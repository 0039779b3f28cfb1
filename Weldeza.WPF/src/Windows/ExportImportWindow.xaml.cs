/*
 * Wires the export/import window's controls to its view model through ReactiveUI bindings that are
 * set up each time the window activates. Every binding and subscription is tied to the
 * activation's CompositeDisposable, so they all end together. The export side and the import side
 * share one workspace list and one selected-workspace property. The view model's dialog
 * interactions go to a native save-file dialog and to content dialogs hosted in RootGrid through
 * AttachDialog. Whenever the Import command emits, preferences are read again and the application
 * theme is applied from them.
 */
using ReactiveUI;
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Weldeza.Core.Interactors;
using Weldeza.Core.Services.DataManagement;
using Weldeza.Shared.Extensions;
using Weldeza.WPF.Extensions;
using Weldeza.WPF.Services;
using Weldeza.WPF.Startup;
using Weldeza.WPF.Views.ContentDialog;
using static Weldeza.Core.Desktop.UI.ViewModels.ExportImportWindowViewModel;
using System.Reactive.Disposables;

namespace Weldeza.WPF.Windows
{
    public partial class ExportImportWindow : DisposableSubscriptionWindow<Core.Desktop.UI.ViewModels.ExportImportWindowViewModel>, ICanAttachDialog
    {
        /// <summary>
        /// Resolved once in the constructor and used only by updateApplicationTheme, to fetch the
        /// current preferences after an import.
        /// </summary>
        private readonly IPreferencesInteractorFactory preferencesInteractor;

        public ExportImportWindow()
        {
            // Must run before OnActivated, because the bindings there reach the named controls it
            // creates.
            InitializeComponent();
            preferencesInteractor = WpfDependencyContainer.Instance.InteractorFactory.Preferences;
        }

        protected override void OnActivated(System.Reactive.Disposables.CompositeDisposable d)
        {
            ViewModel.Workspaces
                .BindTo(this, view => view.ExportWorkspaceComboBox.ItemsSource)
                .DisposeWith(d);

            this.Bind(ViewModel, vm => vm.SelectedWorkspace, view => view.ExportWorkspaceComboBox.SelectedItem)
                .DisposeWith(d);

            // This is a plain assignment, not a binding, so the list reference is read once per
            // activation.
            this.FormatComboBox.ItemsSource = ViewModel.AvailableExportFormatViewModels;
            // Converts between the enum on the view model and the item shown in the combo box. If
            // Format has no matching item, FirstOrDefault yields null and nothing is selected. A
            // null or unrelated SelectedItem writes default(ExportImportFormat) back to the view
            // model.
            this.Bind(
                    ViewModel, vm => vm.Format,
                    view => view.FormatComboBox.SelectedItem,
                    format => ViewModel.AvailableExportFormatViewModels.FirstOrDefault(vm => vm.Format == format),
                    viewItem => (viewItem as ExportImportFormatViewModel)?.Format ?? default(ExportImportFormat)
            )
                .DisposeWith(d);

            this.BindCommand(ViewModel, vm => vm.Export, v => v.ExportButton)
                .DisposeWith(d);

            ViewModel.Export.IsExecuting
                .BindTo(this, view => view.ExportButton.IsInProgress)
                .DisposeWith(d);

            this.Bind(ViewModel, vm => vm.FromDate, view => view.DateRangePicker.FromDate).DisposeWith(d);
            this.Bind(ViewModel, vm => vm.ToDate, view => view.DateRangePicker.ToDate).DisposeWith(d);
            this.Bind(ViewModel, vm => vm.DisplayFromDate, view => view.DateRangePicker.DisplayFromDate).DisposeWith(d);
            this.Bind(ViewModel, vm => vm.DisplayToDate, view => view.DateRangePicker.DisplayToDate).DisposeWith(d);

            this.Bind(
                    ViewModel,
                    vm => vm.IncludeUnsyncedTimeEntriesOnly,
                    view => view.IncludeUnsyncedTimeEntriesOnlyCheckBox.IsChecked
                )
                .DisposeWith(d);

            this.Bind(
                    ViewModel,
                    vm => vm.IncludeConfigurationData,
                    view => view.IncludeConfigurationDataCheckBox.IsChecked
                )
                .DisposeWith(d);

            ViewModel.Workspaces
                .BindTo(this, view => view.ImportWorkspaceComboBox.ItemsSource)
                .DisposeWith(d);

            // Bound to the same SelectedWorkspace as the export combo box, so picking a workspace
            // on either side changes both.
            this.Bind(ViewModel, vm => vm.SelectedWorkspace, view => view.ImportWorkspaceComboBox.SelectedItem)
                .DisposeWith(d);

            this.Bind(ViewModel, vm => vm.ImportFileName, view => view.ImportFilePicker.FileName)
                .DisposeWith(d);

            this.BindCommand(ViewModel, vm => vm.Import, v => v.ImportButton)
                .DisposeWith(d);

            // The Import button is enabled only for a file name with visible characters. A null,
            // empty or whitespace-only name disables it.
            this.OneWayBind(
                    ViewModel, vm => vm.ImportFileName,
                    view => view.ImportButton.IsEnabled,
                    fileName => !string.IsNullOrWhiteSpace(fileName)
                )
                .DisposeWith(d);

            ViewModel.Import.IsExecuting
                .BindTo(this, view => view.ImportButton.IsInProgress)
                .DisposeWith(d);

            // Runs after each value Import emits, so the theme follows whatever preferences are
            // stored once the import has run.
            ViewModel.Import
                .Subscribe(updateApplicationTheme)
                .DisposeWith(d);

            ViewModel.SaveExportDialog
                .BindToNativeSaveFileDialog()
                .DisposeWith(d);

            ViewModel.ExportImportResultDialog
                .BindToView(this)
                .DisposeWith(d);

            // When the view model reports no more than one workspace, the workspace labels and
            // combo boxes on both sides are collapsed.
            ViewModel.HasMultipleWorkspaces
                .Select(VisibilityConverterExtensions.CollapseIfFalse)
                .Subscribe(updateWorkspaceVisibility)
                .DisposeWith(d);

            // The checkbox is disabled while Format holds the enum's default value. Its bound
            // IncludeConfigurationData value is left unchanged.
            ViewModel.WhenAnyValue(vm => vm.Format)
                .Select(format => format != default(ExportImportFormat))
                .BindTo(this, view => view.IncludeConfigurationDataCheckBox.IsEnabled)
                .DisposeWith(d);
        }

        private void updateWorkspaceVisibility(System.Windows.Visibility visibility)
        {
            ExportWorkspaceTextBlock.Visibility = visibility;
            ExportWorkspaceComboBox.Visibility = visibility;

            ImportWorkspaceTextBlock.Visibility = visibility;
            ImportWorkspaceComboBox.Visibility = visibility;
        }

        /// <summary>
        /// Content dialogs such as the export/import result dialog bound above are hosted inside
        /// RootGrid.
        /// </summary>
        public IDisposable AttachDialog(ModernWpf.Controls.ContentDialog contentDialog) => contentDialog.AttachTo(RootGrid);

        private async Task updateApplicationTheme()
        {
            // The theme is applied only after the preferences fetch completes; a failure there
            // skips the theme change.
            var preferences = await preferencesInteractor.Get().Execute();
            Services.Theming.ApplyApplicationTheme(preferences.Theme);
        }
    }
}
