/*
 * Default project and task choice; Default leaves both ids null.
 */
namespace Weldeza.Shared.Models.Settings;

public record DefaultProjectSettings(long? ProjectId, long? TaskId)
{
    public static DefaultProjectSettings Default => new DefaultProjectSettings(null, null);
}
