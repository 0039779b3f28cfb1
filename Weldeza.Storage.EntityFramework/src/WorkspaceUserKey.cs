/*
 * Immutable pair of workspace and user server ids with value equality.
 */
namespace Weldeza.Storage.EntityFramework;

internal record WorkspaceUserKey(long WorkspaceId, long UserServerId);
