/*
 * Turns a project drop-down record into a row that shows its name, color, client, workspace and
 * task count, and carries commands for select, expand, pin, edit and archive. It also works out
 * from the project's and workspace's permissions whether editing, archiving and pinning are
 * allowed. Equality and hashing compare only id, name, color ignoring case, and the task count
 * text.
 */
using System;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Weldeza.Shared.Extensions;
using Weldeza.Core.Desktop.UI.Extensions;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.AutoComplete;

namespace Weldeza.Core.Desktop.UI.DropDowns.Project
{
    public class ProjectItemViewModel : ReactiveObject, IGroupViewModel, IEquatable<IGroupViewModel>, IFocusableListItemViewModel, ISelectableListItemViewModel
    {
        public long WorkspaceId { get; }
        public long Id { get; }
        public string Name { get; }
        public string Color { get; }
        public string TasksCountString { get; }
        public string ClientName { get; }
        public string WorkspaceName { get; }

        public bool IsExpanded { get; set; }
        /// <summary>
        /// True only for a collapsed project with at least one task. For example, 3 tasks and not
        /// expanded gives true, while 0 tasks always gives false.
        /// </summary>
        public bool HasCollapsedTasks => !IsExpanded && TasksCount > 0;

        [Reactive]
        public bool IsFocused { get; set; }

        [Reactive]
        public bool IsSelected { get; set; }

        public RelayCommand<IGroupViewModel> Select { get; }
        public RelayCommand<long> Expand { get; }
        public RelayCommand<IGroupViewModel> Edit { get; }
        public RelayCommand<IGroupViewModel> Archive { get; }
        public RelayCommand<IGroupViewModel> TogglePin { get; }
        public int TasksCount { get; }

        public bool IsEditingAllowed { get; }

        public bool? IsBillable { get; }
        public bool IsArchivingAllowed { get; }
        public bool IsPinned { get; }
        public bool IsPinningAllowed { get; }

        /// <summary>
        /// The pin, edit and archive commands are optional and stay null when omitted.
        /// </summary>
        public ProjectItemViewModel(
            ProjectDropDownDto project,
            RelayCommand<IGroupViewModel> select,
            RelayCommand<long> expand,
            RelayCommand<IGroupViewModel> togglePin = null,
            RelayCommand<IGroupViewModel> edit = null,
            RelayCommand<IGroupViewModel> archive = null)
        {
            WorkspaceId = project.Workspace.Id;
            Id = project.Id;
            Name = project.Name;
            Color = project.Color;
            IsBillable = project.IsBillable;
            Select = select;
            Expand = expand;
            TogglePin = togglePin;
            TasksCount = project.Tasks.Count;
            IsPinned = project.IsPinned;
            TasksCountString = project.GetTaskCountString();
            // Null when the project has no client.
            ClientName = project.Client?.Name;
            WorkspaceName = project.Workspace.Name;
            Edit = edit;
            Archive = archive;

            // A project without a ServerId passes even without the UpdateProject permission.
            IsEditingAllowed =
                project.Permissions.Contains(ProjectPermission.UpdateProject)
                || !project.ServerId.HasValue;

            // Same rule as editing: the ArchiveProject permission or a missing ServerId allows
            // archiving.
            IsArchivingAllowed =
                project.Permissions.Contains(ProjectPermission.ArchiveProject)
                || !project.ServerId.HasValue;

            // Pinning depends only on the workspace's permissions, not on the project's own.
            IsPinningAllowed =
                project.Workspace.Permissions.Contains(WorkspacePermission.PinProjects);
        }

        private bool equals(ProjectItemViewModel project)
        {
            if (project == null) return false;

            // Colors are lowercased on both sides, so "#FF0000" equals "#ff0000". Expansion,
            // focus, selection and pin state are not compared, so rows differing only in those
            // count as equal.
            return project.Id == Id
                   && project.Name == Name
                   && project.Color.ToLower() == Color.ToLower()
                   && project.TasksCountString == TasksCountString;
        }

        public bool Equals(IGroupViewModel other)
            => equals(other as ProjectItemViewModel);

        public override bool Equals(object obj)
            => equals(obj as ProjectItemViewModel);

        /// <summary>
        /// Color is lowercased here too, keeping the hash consistent with the case-insensitive
        /// equality.
        /// </summary>
        public override int GetHashCode()
            => HashCode.Combine(Id, Name, Color.ToLower(), TasksCountString);
    }
}
