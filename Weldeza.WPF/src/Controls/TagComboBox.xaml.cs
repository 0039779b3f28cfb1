/*
 * Wires the tag combo box to its view model once the control is activated, and adds every
 * subscription to the disposable passed to setupViewModelSubscriptions. It hands the nested
 * tagsDropDown its own view model and links the toggle and the dropdown in both directions: clicks
 * push the checked state into the dropdown's open state, and the view model's open state is
 * written back onto the toggle. The selected tags decide the label, showing either their formatted
 * summary or the placeholder.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using ReactiveUI;
using Weldeza.Core.Desktop.UI.ViewModels.Controls;
using Weldeza.Shared.Model.Extensions;
using Weldeza.WPF.Extensions;
using DynamicData.Kernel;

namespace Weldeza.WPF.Controls;

public partial class TagComboBox
{
    public string PlaceholderText { get; set; }

    public TagComboBox()
    {
        InitializeComponent();

        this.WhenActivated(d => this.WhenAnyViewModel(setupViewModelSubscriptions).DisposeWith(d));
    }

    private void setupViewModelSubscriptions(TagComboBoxViewModel vm, CompositeDisposable d)
    {
        tagsDropDown.ViewModel = vm.TagsDropdownViewModel;

        // ToggleButton flips IsChecked before it raises Click, so the value read here is the new
        // state; IsChecked is nullable, and null counts as closed.
        tagComboBox.Events().Click
          .Subscribe(_ => vm.TagsDropdownViewModel.IsDropDownOpen.Accept(tagComboBox.IsChecked == true))
          .DisposeWith(d);

        vm.IsOpen
          .Select(isOpen => isOpen.ValueOr(false))
          .Subscribe(isOpen => tagComboBox.IsChecked = isOpen)
          .DisposeWith(d);

        vm.WhenAnyValue(x => x.Tags)
           .Select(tags => tags.Values.FormatTags())
           .Subscribe(text => tagsSummaryTextBlock.Text = text)
           .DisposeWith(d);

        // This subscription and the next one are complementary, so with three tags the summary
        // shows and the placeholder hides, and with none the reverse.
        vm.WhenAnyValue(x => x.Tags)
          .Select(tags => tags.Any() ? Visibility.Visible : Visibility.Collapsed)
          .Subscribe(visibility => tagsSummaryTextBlock.Visibility = visibility)
          .DisposeWith(d);

        vm.WhenAnyValue(x => x.Tags)
          .Select(tags => tags.Any() ? Visibility.Collapsed : Visibility.Visible)
          .Subscribe(visibility => placeholderTextBlock.Visibility = visibility)
          .DisposeWith(d);
    }
}
