/*
 * Says whether time entries come from a running timer or from manual start and stop input.
 */
namespace Weldeza.Shared.Models.Settings;

public enum TimeEntryStartStopInputMode
{
    Timer,
    Manual
}
