/*
 * A drop-down entry that holds only a focus flag; every instance equals every other of its type
 * and all share one hash code, so lists treat them as one item.
 */
using Weldeza.Core.Desktop.UI.DropDowns.Shared;

namespace Weldeza.Core.Desktop.UI.DropDowns.Tags;

public class NoMatchingTagsItemViewModel : IDropDownItemViewModel
{
    public bool IsFocused { get; set; }

    public bool Equals(IDropDownItemViewModel other)
        => other is NoMatchingTagsItemViewModel;

    public override bool Equals(object obj)
        => Equals(obj as NoMatchingTagsItemViewModel);

    public override int GetHashCode()
        => typeof(NoMatchingTagsItemViewModel).GetHashCode();
}
