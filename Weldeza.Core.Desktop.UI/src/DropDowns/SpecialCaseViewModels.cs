/*
 * Two placeholder drop-down items that carry display text only. Each compares equal to any other
 * instance of its own class, whatever its title or description.
 */
using Weldeza.Core.Desktop.UI.DropDowns.Shared;

namespace Weldeza.Core.Desktop.UI.DropDowns;

public class NoEntityItemViewModel : IDropDownItemViewModel
{
    public string Title { get; }
    public string Description { get; }
    public bool IsFocused { get; set; }

    public NoEntityItemViewModel(string title, string description)
    {
        Title = title;
        Description = description;
    }

    /// <summary>
    /// Text is ignored, so two instances with different titles are equal; a null or different-typed
    /// argument gives false.
    /// </summary>
    public bool Equals(IDropDownItemViewModel other)
        => other is NoEntityItemViewModel;

    public override bool Equals(object obj)
        => Equals(obj as NoEntityItemViewModel);

    /// <summary>
    /// Hashing the type puts every instance in one bucket, which matches the type-only equality.
    /// </summary>
    public override int GetHashCode()
        => typeof(NoEntityItemViewModel).GetHashCode();
}

public class NoMatchingEntitiesItemViewModel : IDropDownItemViewModel
{
    public string Title { get; }
    public string Description { get; }
    public bool IsFocused { get; set; }

    public NoMatchingEntitiesItemViewModel(string title, string description)
    {
        Title = title;
        Description = description;
    }

    /// <summary>
    /// As with the item above, only the runtime type decides equality, and a null argument gives
    /// false.
    /// </summary>
    public bool Equals(IDropDownItemViewModel other)
        => other is NoMatchingEntitiesItemViewModel;

    public override bool Equals(object obj)
        => Equals(obj as NoMatchingEntitiesItemViewModel);

    public override int GetHashCode()
        => typeof(NoMatchingEntitiesItemViewModel).GetHashCode();
}
