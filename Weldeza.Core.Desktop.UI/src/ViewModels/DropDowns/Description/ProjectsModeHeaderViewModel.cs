/*
 * Non-focusable section header in projects mode; the text is uppercased on construction, and
 * equality and hashing use only that text.
 */
using System;
using Weldeza.Core.Desktop.UI;


namespace Weldeza.Core.Desktop.UI.ViewModels.DropDowns.Description;

public class ProjectsModeHeaderViewModel : IDescriptionDropDownItemViewModel
{
    public string Text { get; }

    public bool IsExpanded { get; set; }
    public bool IsFocused { get; set; }
    public bool CanFocus => false;

    public ProjectsModeHeaderViewModel(string text)
    {
        // ToUpper uses the current culture, so "Projects" and "PROJECTS" build equal headers; null
        // text throws here.
        Text = text.ToUpper();
    }

    public bool Equals(IDescriptionDropDownItemViewModel other)
        => other is ProjectsModeHeaderViewModel header && header.Text == Text;

    public override bool Equals(object obj)
        => Equals(obj as ProjectsModeHeaderViewModel);

    public override int GetHashCode() => Text.GetHashCode();
}
