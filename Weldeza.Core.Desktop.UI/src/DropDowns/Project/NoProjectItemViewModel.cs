/*
 * Represents a "no project" choice in a project dropdown as a list item whose focus and selection
 * raise ReactiveUI change notifications. It holds the workspace it belongs to and a select command
 * supplied by its creator.
 */
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace Weldeza.Core.Desktop.UI.DropDowns.Project
{
    public class NoProjectItemViewModel : ReactiveObject, IGroupViewModel, IFocusableListItemViewModel, ISelectableListItemViewModel
    {
        public bool IsExpanded { get; set; }

        [Reactive]
        public bool IsFocused { get; set; }

        [Reactive]
        public bool IsSelected { get; set; }

        public RelayCommand<IGroupViewModel> Select { get; set; }

        public long WorkspaceId { get; }

        public NoProjectItemViewModel(long workspaceId, RelayCommand<IGroupViewModel> select)
        {
            WorkspaceId = workspaceId;
            Select = select;
        }

        public bool Equals(IGroupViewModel other)
            => other is NoProjectItemViewModel noProject && noProject.WorkspaceId == WorkspaceId;

        /// <summary>
        /// Any object that is not a NoProjectItemViewModel becomes null, which the pattern check
        /// rejects, so the result is false.
        /// </summary>
        public override bool Equals(object obj) => Equals((IGroupViewModel)(obj as NoProjectItemViewModel));

        public override int GetHashCode() => 1;
    }
}
