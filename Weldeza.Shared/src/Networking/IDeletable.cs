/*
 * Exposes a nullable server deletion time that the synced networking entities inherit.
 */
using System;

namespace Weldeza.Shared.Models.Networking
{
    public interface IDeletable
    {
        DateTimeOffset? ServerDeletedAt { get; }
    }
}
