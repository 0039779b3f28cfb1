/*
 * Positional record holding five boolean flags, compared by value.
 */
namespace Weldeza.Shared.Models.Networking;

public record TimeEntryConstraints(
    bool TimeEntryConstraintsEnabled,
    bool ProjectPresent,
    bool TaskPresent,
    bool TagPresent,
    bool DescriptionPresent);
