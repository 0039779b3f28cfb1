/*
 * Edits a rule that matches a keyword in application titles. When the view activates, it fills the
 * keyword box from the stored rule, sends each edit to the view model, and redraws the formatted
 * text whenever the keyword or its mode changes. It also binds the keyword mode combo box both
 * ways through the list of mode items. Every subscription is added to the activation's disposable,
 * so it ends when the view deactivates.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Controls.Primitives;
using ReactiveUI;
using Weldeza.Core.Desktop.UI.ViewModels.Autotracking;
using Weldeza.Core.Extensions;
using Weldeza.Shared.Extensions;
using Weldeza.WPF.Extensions;

namespace Weldeza.WPF.Windows.Preferences.Autotracking
{
    public partial class AppTitleKeywordRuleEditor : RuleEditorBase<AppTitleKeywordRuleViewModel>
    {
        public AppTitleKeywordRuleEditor()
        {
            InitializeComponent();

            // All wiring waits for activation because onActivated reads ViewModel and registers
            // subscriptions to be disposed.
            this.WhenActivated(onActivated);
        }

        private void onActivated(System.Reactive.Disposables.CompositeDisposable disposable)
        {
            // The box is filled before TextChanged is observed, so this initial text is not sent
            // back to the view model.
            keywordTextBox.Text = ViewModel.Rule.Keyword;

            // Share lets both subscribers below use one TextChanged subscription, and
            // DistinctUntilChanged drops events that leave the text unchanged.
            var keywordObservable = keywordTextBox.Events()
                .TextChanged
                .SelectValue(() => keywordTextBox.Text)
                .DistinctUntilChanged()
                .Share();

            keywordObservable
                .Subscribe(ViewModel.Keyword.Set)
                .DisposeWith(disposable);

            // WhenAnyValue emits the current mode as soon as it is subscribed, so the formatted
            // text is also built once on activation.
            ViewModel.WhenAnyValue(vm => vm.KeywordMode)
                .SelectUnit()
                .Merge(keywordObservable.SelectUnit())
                .Subscribe(UpdateFormattedText)
                .DisposeWith(disposable);

            this.BindValidationError(ViewModel, vm => vm.Keyword.Validation, view => view.keywordTextBox)
                .DisposeWith(disposable);

            keywordModeComboBox.ItemsSource = ViewModel.AvailableKeywordModeViewModels;

            // A mode with no matching item leaves the selection null, and any selection that is
            // not a mode item maps back to the mode's default value.
            this.Bind(ViewModel,
                    vm => vm.KeywordMode,
                    view => view.keywordModeComboBox.SelectedItem,
                    keywordMode => ViewModel.AvailableKeywordModeViewModels
                        .FirstOrDefault(kvm => kvm.KeywordMode == keywordMode),
                    viewItem => viewItem is AppTitleKeywordRuleViewModel.KeywordModeViewModel kvm
                        ? kvm.KeywordMode
                        : default)
                .DisposeWith(disposable);
        }
    }
}
