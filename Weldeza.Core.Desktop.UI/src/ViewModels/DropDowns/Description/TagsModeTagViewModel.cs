/*
 * Tag row in the description drop-down. Select passes the row to the relay given at construction,
 * and the tag name alone is its identity.
 */
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Weldeza.Core.Desktop.UI;
using Weldeza.Shared.Extensions.Reactive;
using Weldeza.Shared.Models;

namespace Weldeza.Core.Desktop.UI.ViewModels.DropDowns.Description;

public class TagsModeTagViewModel : ReactiveObject, IDescriptionDropDownItemViewModel
{
    public long Id { get; }
    public long WorkspaceId { get; }
    public string Name { get; }

    public bool IsExpanded { get; set; }
        
    [Reactive]
    public bool IsFocused { get; set; }

    public TagsModeTagViewModel(Tag tag, Relay<IDescriptionDropDownItemViewModel> select)
    {
        Id = tag.Id;
        WorkspaceId = tag.WorkspaceId;
        Name = tag.Name;
        Select = new RelayCommand(() => select.Accept(this));
    }

    /// <summary>
    /// Id and WorkspaceId are ignored, so tag 5 "urgent" in workspace 1 equals tag 9 "urgent" in
    /// workspace 2, while "Urgent" differs because string == is ordinal.
    /// </summary>
    public bool Equals(IDescriptionDropDownItemViewModel other)
        => other is TagsModeTagViewModel tag && tag.Name == Name;
    
    public override bool Equals(object obj)
        => Equals(obj as TagsModeTagViewModel);
    
    public override int GetHashCode() => Name.GetHashCode();
    
    public RelayCommand Select { get; init; }
}
