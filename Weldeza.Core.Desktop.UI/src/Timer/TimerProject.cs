/*
 * Pairs an optional project ID and task ID; NoProject leaves both null.
 */
namespace Weldeza.Core.Desktop.UI.Timer;

public record TimerProject(
    long? ProjectId,
    long? TaskId
) {
    public static TimerProject NoProject { get; } = new (null, null);
}
