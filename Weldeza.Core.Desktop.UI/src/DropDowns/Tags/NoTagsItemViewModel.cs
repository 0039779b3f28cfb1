/*
 * An empty-state drop-down entry with just a focus flag, whose equality and hash depend only on
 * its type, so any two instances count as the same entry.
 */
using Weldeza.Core.Desktop.UI.DropDowns.Shared;

namespace Weldeza.Core.Desktop.UI.DropDowns.Tags;

public class NoTagsItemViewModel : IDropDownItemViewModel
{
    public bool IsFocused { get; set; }
    
    public bool Equals(IDropDownItemViewModel other) 
        => other is NoTagsItemViewModel;
    
    public override bool Equals(object obj) 
        => Equals(obj as NoTagsItemViewModel);

    public override int GetHashCode()
        => typeof(NoTagsItemViewModel).GetHashCode();
}
