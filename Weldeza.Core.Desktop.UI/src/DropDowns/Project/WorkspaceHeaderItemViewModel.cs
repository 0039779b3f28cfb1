/*
 * Represents a workspace heading inside the grouped project list, showing its name and logo. It
 * never takes focus, so keyboard focus and Select skip it. Two headers are equal when their
 * workspace ids match.
 */
using System;
using Weldeza.Shared.Models.AutoComplete;

namespace Weldeza.Core.Desktop.UI.DropDowns.Project
{
    public class WorkspaceHeaderItemViewModel : IGroupViewModel, IEquatable<IGroupViewModel>, IFocusableListItemViewModel
    {
        public string Name { get; }
        public string LogoUri { get; }
        /// <summary>
        /// Because this is always false, getFocusableItem returns null for a header and nothing
        /// gets selected.
        /// </summary>
        public bool CanFocus => false;

        private readonly WorkspaceDropDownDto workspace;

        public WorkspaceHeaderItemViewModel(WorkspaceDropDownDto workspace)
        {
            this.workspace = workspace;

            Name = workspace.Name;
            LogoUri = workspace.LogoUrl;
        }

        public bool Equals(IGroupViewModel other)
        {
            return other is WorkspaceHeaderItemViewModel viewModel
                   && this.workspace.Id == viewModel.workspace.Id;
        }

        /// <summary>
        /// Any other type, or null, fails the type check inside Equals and gives false.
        /// </summary>
        public override bool Equals(object other)
            => Equals(other as IGroupViewModel);

        public override int GetHashCode()
            => workspace.GetHashCode();

        public bool IsExpanded { get; set; }

        public bool IsFocused { get; set; }
    }
}
