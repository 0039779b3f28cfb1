/*
 * Models the placeholder row shown when a project list has nothing to show. It picks its header
 * from whether any projects exist at all and carries the create command for the typed project
 * name.
 */
using System;
using ReactiveUI;
using Weldeza.Shared;
using Weldeza.Shared.Models.Analytics;
using System.Reactive;

namespace Weldeza.Core.Desktop.UI.DropDowns.Project
{
	public class EmptyProjectsListItemViewModel : IGroupViewModel, IEquatable<IGroupViewModel>, IFocusableListItemViewModel
    {
        public string Header { get; }
        public string ProjectName { get; }
        public bool IsExpanded { get; set; }
        public bool IsFocused { get; set; }
        public bool CanFocus => false;

        public ReactiveCommand<EntityCreationAction, Unit> CreateProject { get; }

		public EmptyProjectsListItemViewModel(bool hasAnyProjects, string projectName, ReactiveCommand<EntityCreationAction, Unit> createProject)
		{
            // With projects present, an empty list means nothing matched the filter; otherwise
            // none exist yet.
            Header = hasAnyProjects ? Resources.NoMatchingProjects : Resources.NoProjectsYet;
            ProjectName = projectName;
            CreateProject = createProject;
        }

        /// <summary>
        /// Only header and project name are compared; the command is ignored, and object Equals and
        /// GetHashCode keep their defaults.
        /// </summary>
        public bool Equals(IGroupViewModel other)
			=> other is EmptyProjectsListItemViewModel otherProject
                && otherProject.Header == Header
                && otherProject.ProjectName == ProjectName;
    }
}
