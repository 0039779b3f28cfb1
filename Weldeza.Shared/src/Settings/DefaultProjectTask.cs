/*
 * Positional record grouping workspace, project and task ids, each nullable.
 */
namespace Weldeza.Shared.Models.Settings;

public record DefaultProjectTask(long? WorkspaceId, long? ProjectId, long? TaskId);
