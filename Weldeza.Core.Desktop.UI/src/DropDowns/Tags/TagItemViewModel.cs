/*
 * A checkable tag entry for a drop-down that copies a tag's id and name and raises change
 * notifications when its checked or focused state changes. Its Toggle command hands the entry to a
 * callback supplied by the caller. Equality and hashing use only the tag id, so two entries for
 * the same tag match whatever their index or state.
 */
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Weldeza.Shared.Models;
using Weldeza.Core.Desktop.UI.DropDowns.Shared;

namespace Weldeza.Core.Desktop.UI.DropDowns.Tags;

public class TagItemViewModel : ReactiveObject, ITagDropDownItemViewModel
{
    [Reactive]
    public bool IsChecked { get; set; }

    [Reactive]
    public bool IsFocused { get; set; }

    public int Index { get; }
    
    public long Id { get; }

    public string Name { get; }

    public RelayCommand Toggle { get; private set; }
    
    public static TagItemViewModel CreateFrom(Tag tag)
        => new TagItemViewModel(tag, 0, true, null);

    public TagItemViewModel(Tag tag, int index, bool isChecked, System.Action<TagItemViewModel> select)
    {
        Id = tag.Id;
        Name = tag.Name;
        Index = index;
        IsChecked = isChecked;
        
        // The lambda captures this, so the callback receives this exact entry each time the
        // command runs.
        Toggle = new RelayCommand(() => select(this));
    }
    
    public override bool Equals(object obj) 
        => Equals(obj as IDropDownItemViewModel);

    public bool Equals(IDropDownItemViewModel other)
    {
        if (other is not TagItemViewModel taskItem)
            return false;

        return taskItem.Id == Id;
    }

    public override int GetHashCode()
        => Id.GetHashCode();
}
