
/*
 * Header row above the pinned projects in a project dropdown; it reports that it cannot take
 * focus, and any two headers compare equal.
 */
namespace Weldeza.Core.Desktop.UI.DropDowns.Project
{
    public class PinnedProjectsHeaderViewModel : IGroupViewModel, IFocusableListItemViewModel
    {
        public bool IsExpanded { get; set; }
        public bool IsFocused { get; set; }
        public bool CanFocus => false;

        public bool Equals(IGroupViewModel other)
            => other is PinnedProjectsHeaderViewModel;

        public override int GetHashCode() => 1;
    }
}
