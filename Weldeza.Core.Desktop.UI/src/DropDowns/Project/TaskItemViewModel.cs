using System;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Weldeza.Shared.Models.AutoComplete;

namespace Weldeza.Core.Desktop.UI.DropDowns.Project
{
    /// <summary>
    /// A task row under a project; it keeps a reference to its parent project's view model.
    /// </summary>
    public class TaskItemViewModel : ReactiveObject, IGroupViewModel, IEquatable<IGroupViewModel>, IFocusableListItemViewModel, ISelectableListItemViewModel
    {
        public long WorkspaceId { get; }
        public long Id { get; }
        public string Name { get; }

        public ProjectItemViewModel Project { get; }
        public bool IsExpanded { get; set; }

        [Reactive] public bool IsFocused { get; set; }
        [Reactive] public bool IsSelected { get; set; }

        public RelayCommand<IGroupViewModel> Select { get; }

        public TaskItemViewModel(
            TaskDropDownDto task,
            ProjectItemViewModel projectViewModel,
            RelayCommand<IGroupViewModel> select
        ) {
            WorkspaceId = task.WorkspaceId;
            Id = task.Id;
            Name = task.Name;

            Project = projectViewModel;
            Select = select;
        }

        /// <summary>
        /// Tasks compare by id, so two tasks with the same name in different projects stay
        /// distinct.
        /// </summary>
        public bool Equals(IGroupViewModel other)
            => other is TaskItemViewModel project && project.Id == Id;

        /// <summary>
        /// Passing a non-task object yields null, which Equals then rejects.
        /// </summary>
        public override bool Equals(object obj) => Equals(obj as TaskItemViewModel);
        /// <summary>
        /// Hash by Id alone to stay consistent with id-only equality.
        /// </summary>
        public override int GetHashCode() => Id.GetHashCode();
    }
}
