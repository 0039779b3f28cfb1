
/*
 * Checks that a time entry's workspace matches the workspace of its chosen project, using the
 * local project id.
 */
namespace Weldeza.Storage.EntityFramework.Extensions
{
    internal static class QueryExtensions
    {
        public static bool TimeEntryWorkspaceMatchesItsProjectWorkspace(this WeldezaDatabase db, long timeEntryWorkspaceId, long? projectId)
        {
            // With no project, there is nothing to mismatch.
            if (projectId.HasValue == false)
                return true;

            // If no project has this local id, the result is null, which never equals a workspace
            // id, so the check fails.
            var projectWorkspaceId = db.Projects
                .WithLocalId(projectId.Value)
                ?.WorkspaceId;

            return projectWorkspaceId == timeEntryWorkspaceId;
        }
    }
}
