/*
 * Immutable record of progress, elapsed and remaining time; Default zeroes all three.
 */
using System;

namespace Weldeza.Core.Services;

record PomodoroProgressTime(TimeSpan ProgressTime, TimeSpan ElapsedTime, TimeSpan RemainingTime)
{
    public static PomodoroProgressTime Default => new(TimeSpan.Zero, TimeSpan.Zero, TimeSpan.Zero);
}
