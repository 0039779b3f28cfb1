/*
 * Shows one autotracking rule as a list row: the toggle starts from and writes back the rule's
 * Enabled flag, and pressing the row opens it in the editor.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using ReactiveUI;
using Weldeza.Core.Desktop.UI.ViewModels;
using Weldeza.Core.Desktop.UI.ViewModels.Autotracking;
using Weldeza.Shared.Extensions;
using Weldeza.WPF.Extensions;

namespace Weldeza.WPF.Windows.Preferences.Autotracking;

public partial class AutotrackingRuleListItem : ReactiveUserControl<IAutotrackingRuleViewModel>
{
    public AutotrackingRuleListItem()
    {
        InitializeComponent();

        this.WhenActivated(onActivated);
    }

    private void onActivated(CompositeDisposable disposable)
    {
        toggleSwitch.IsOn = ViewModel.Rule.Enabled;
        ruleDescription.FormattedText = ViewModel.FormattedDescription;

        toggleSwitch
            .ToggleStateChanged()
            .Subscribe(isOn => ViewModel.Rule.Enabled = isOn)
            .DisposeWith(disposable);

        // Each mouse press wraps this row's view model in a fresh editor input and runs Edit with
        // it.
        layoutRoot.Events().MouseDown
            .SelectValue(() => new AutotrackingRuleEditorViewModelInput(ViewModel))
            .InvokeCommand(ViewModel.Edit)
            .DisposeWith(disposable);
    }
}
