/*
 * Projects-mode row standing for "no project". Selecting it passes the row itself to the relay
 * supplied at construction, and any two instances are equal.
 */
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Weldeza.Core.Desktop.UI;
using Weldeza.Shared.Extensions.Reactive;

namespace Weldeza.Core.Desktop.UI.ViewModels.DropDowns.Description;

public class ProjectsModeNoProjectViewModel : ReactiveObject, IDescriptionDropDownItemViewModel
{
    public bool IsExpanded { get; set; }

    [Reactive]
    public bool IsFocused { get; set; }

    public ProjectsModeNoProjectViewModel(Relay<IDescriptionDropDownItemViewModel> select)
    {
        Select = new RelayCommand(() => select.Accept(this));
    }

    public bool Equals(IDescriptionDropDownItemViewModel other)
        => other is ProjectsModeNoProjectViewModel;
    
    public override bool Equals(object obj)
        => Equals(obj as ProjectsModeNoProjectViewModel);
    
    /// <summary>
    /// A constant hash fits the type-only equality, since all instances compare equal.
    /// </summary>
    public override int GetHashCode() => 1;
    
    public RelayCommand Select { get; init; }
}
