/*
 * Exposes At, a DateTimeOffset that the networking entities inherit as their last-change time.
 */
using System;

namespace Weldeza.Shared.Models.Networking
{
    public interface ILastChangedDatable
    {
        DateTimeOffset At { get; }
    }
}
