/*
 * Non-focusable section header for suggestions mode; its text is stored uppercased, and that text
 * alone drives equality and hashing.
 */
using System;
using Weldeza.Core.Desktop.UI;

namespace Weldeza.Core.Desktop.UI.ViewModels.DropDowns.Description;

public class SuggestionsModeHeaderViewModel : IDescriptionDropDownItemViewModel
{
    public string Text { get; }

    public bool IsExpanded { get; set; }
    public bool IsFocused { get; set; }
    public bool CanFocus => false;

    public SuggestionsModeHeaderViewModel(string text)
    {
        // Uppercasing uses the current culture, so "Recent" and "RECENT" give equal headers; a
        // null text throws.
        Text = text.ToUpper();
    }

    public bool Equals(IDescriptionDropDownItemViewModel other)
        => other is SuggestionsModeHeaderViewModel header && header.Text == Text;

    public override bool Equals(object obj)
        => Equals(obj as SuggestionsModeHeaderViewModel);

    public override int GetHashCode() => Text.GetHashCode();
}
