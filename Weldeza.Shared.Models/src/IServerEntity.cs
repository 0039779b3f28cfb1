/*
 * Extends IEntity with a nullable ServerId next to the Id, plus an At timestamp that carries an
 * offset.
 */
namespace Weldeza.Shared.Models
{
    using System;
    public interface IServerEntity : IEntity
    {
        long? ServerId { get; }
        DateTimeOffset At { get; }
    }
}
