/*
 * Builds the localized task-count label shown beside a project in a drop-down.
 */
using Weldeza.Shared;
using Weldeza.Shared.Models.AutoComplete;

namespace Weldeza.Core.Desktop.UI.Extensions
{
    public static class ProjectExtensions
    {
        public static string GetTaskCountString(this ProjectDropDownDto project)
        {
            // A null task list counts as zero, which yields an empty string. One task uses the
            // singular resource, and for example 3 gives "3 " plus the plural resource.
            var numOfTasks = project.Tasks?.Count ?? 0;
            return numOfTasks switch
            {
                0 =>  "",
                1 => "1 " + Resources.Task,
                _ => $"{numOfTasks} {Resources.Tasks}"
            };
        }
    }
}
