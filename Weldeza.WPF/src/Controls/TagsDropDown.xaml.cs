/*
 * Shows a popup for filtering, selecting and creating tags, driven by a TagsDropDownViewModel once
 * the control is activated. The view model controls the popup's open state, the result list, and
 * the create button's text, enablement and tooltip, and SearchTerm is bound both ways to the
 * filter box. Key presses in the filter box are turned into DropDownKeyboardOperation values and
 * passed to KeyPressed, and plain Select is dropped while IsSelectionEnabled is false. Choosing a
 * tag item selects the filter text, so the next typing replaces it.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using ReactiveUI;
using Weldeza.Core.Desktop.UI.DropDowns;
using Weldeza.Core.Desktop.UI.DropDowns.Shared;
using Weldeza.Core.Desktop.UI.DropDowns.Tags;
using Weldeza.WPF.Extensions;
using Weldeza.Shared;

namespace Weldeza.WPF.Controls;

public partial class TagsDropDown
{
    public static readonly DependencyProperty PopupPlacementTargetProperty
        = DependencyProperty.Register(
            nameof(PopupPlacementTarget),
            typeof(UIElement),
            typeof(TagsDropDown));

    /// <summary>
    /// Defaults to true; when it is false, canPerformKeyboardOperation drops plain Enter.
    /// </summary>
    public static readonly DependencyProperty IsSelectionEnabledProperty
        = DependencyProperty.Register(
            nameof(IsSelectionEnabled),
            typeof(bool),
            typeof(TagsDropDown),
            new FrameworkPropertyMetadata(defaultValue: true));

    /// <summary>
    /// These keys are marked handled while the list is open, so later handlers on the route,
    /// including the bubbling KeyDown, skip them.
    /// </summary>
    private static readonly Key[] preventEventPropagationForKeys =
        [Key.Escape, Key.LeftAlt, Key.RightAlt, Key.Return, Key.Enter];

    public UIElement PopupPlacementTarget
    {
        get => (UIElement)GetValue(PopupPlacementTargetProperty);
        set => SetValue(PopupPlacementTargetProperty, value);
    }

    public bool IsSelectionEnabled
    {
        get => (bool)GetValue(IsSelectionEnabledProperty);
        set => SetValue(IsSelectionEnabledProperty, value);
    }

    public TagsDropDown()
    {
        InitializeComponent();

        this.WhenActivated(setupSubscriptionsOnControlActivated);
    }

    private void setupSubscriptionsOnControlActivated(CompositeDisposable disposable)
    {
        // Bindings inside the popup that have no explicit source resolve against this control's
        // properties.
        popup.DataContext = this;

        this.WhenAnyViewModel(setupViewModelSubscriptions)
            .DisposeWith(disposable);
    }

    private void preventClosingDialogIfDropDownIsOpen(KeyEventArgs args)
    {
        // With no view model, the `== true` test is false and no key is swallowed.
        if (ViewModel?.IsDropDownOpen.Value == true && preventEventPropagationForKeys.Contains(args.Key))
            args.Handled = true;
    }

    private DropDownKeyboardOperation getOperationFromKeyEvent(KeyEventArgs args)
    {
        // While Alt is held, WPF reports Key.System and puts the real key in SystemKey, so
        // Alt+Down still maps to Down.
        var key = args.Key == Key.System ? args.SystemKey : args.Key;
        bool isControlDown = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);

        // Key.Return and Key.Enter share one value, so both keys reach the Enter arms; the Ctrl
        // arm must come first, or Ctrl+Enter would match plain Select. Unmapped keys give None,
        // which still reaches KeyPressed.
        return key switch
        {
            Key.Up => DropDownKeyboardOperation.Up,
            Key.Down => DropDownKeyboardOperation.Down,
            Key.Escape => DropDownKeyboardOperation.Close,
            Key.Enter when isControlDown => DropDownKeyboardOperation.ControlSelect,
            Key.Enter => DropDownKeyboardOperation.Select,
            Key.Tab => DropDownKeyboardOperation.Close,
            _ => DropDownKeyboardOperation.None
        };
    }

    /// <summary>
    /// Only Select is gated: with selection disabled, Ctrl+Enter still gives ControlSelect.
    /// </summary>
    private bool canPerformKeyboardOperation(DropDownKeyboardOperation operation, bool isSelectionEnabled)
        => operation != DropDownKeyboardOperation.Select || isSelectionEnabled;

    private void updateCreateButtonTooltip(bool isTagCreationAllowed)
    {
        // A tooltip explains the denial, and null clears it once creation is allowed.
        createNewTagButton.ToolTip = !isTagCreationAllowed
            ? new ToolTip { Content = Weldeza.Shared.Resources.TagCreationDeniedInWorkspace }
            : null;
    }

    private void setupViewModelSubscriptions(TagsDropDownViewModel vm, CompositeDisposable d)
    {
        vm.IsDropDownOpen
          .Subscribe(isOpen => popup.IsOpen = isOpen)
          .DisposeWith(d);

        // Moves focus to the filter box each time the create state opens.
        vm.OpenCreateStateObservable
          .Subscribe(_ => filterTextBox.Focus())
          .DisposeWith(d);

        vm.UseCreateStateObservable
          .Select(tagName => string.Format(Weldeza.Shared.Resources.CreateNewTag, tagName))
          .BindTo(createNewTagTextBlock, textBlock => textBlock.Text)
          .DisposeWith(d);

        vm.Results
          .Subscribe(items => results.ItemsSource = items)
          .DisposeWith(d);

        this.Bind(vm, viewModel => viewModel.SearchTerm, view => view.filterTextBox.Text)
          .DisposeWith(d);

        // The key is swallowed while the list is still open, before the view model may close it.
        filterTextBox.Events().PreviewKeyDown
          .Do(preventClosingDialogIfDropDownIsOpen)
          .Select(getOperationFromKeyEvent)
          .Where(operation => canPerformKeyboardOperation(operation, IsSelectionEnabled))
          .Subscribe(vm.KeyPressed.Accept)
          .DisposeWith(d);

        vm.IsCreateNewTagButtonEnabled
          .ObserveOnMainThread()
          .BindTo(this, view => view.createNewTagButton.IsEnabled)
          .DisposeWith(d);

        vm.HasTagCreationPermission
          .ObserveOnMainThread()
          .Subscribe(updateCreateButtonTooltip)
          .DisposeWith(d);

        this.BindCommand(vm, viewModel => viewModel.CreateNewTag, view => view.createNewTagButton,
                Observable.Return(Weldeza.Shared.Models.Analytics.EntityCreationAction.ButtonClick))
          .DisposeWith(d);

        vm.TagSelection
          .OfType<TagItemViewModel>()
          .Subscribe(_ => filterTextBox.SelectAll())
          .DisposeWith(d);
    }
}
