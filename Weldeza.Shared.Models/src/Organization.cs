/*
 * Holds an immutable organization record with its local id, optional server id, name, access and
 * deletion flags, and sync state. The constructor requires a name up front and then stores every
 * argument unchanged.
 */
using System;
using static Weldeza.Shared.Ensure;

namespace Weldeza.Shared.Models
{
    public class Organization : IServerEntity
    {
        /// <summary>
        /// Id is the local key; ServerId stays null until the server has assigned one.
        /// </summary>
        public long Id { get; }

        public long? ServerId { get; }

        public DateTimeOffset At { get; }

        public string Name { get; }

        public bool IsInaccessible { get; }

        public bool IsDeleted { get; }

        public DateTimeOffset? ServerDeletedAt { get; }

        public SyncStatus SyncStatus { get; }

        public string LastSyncErrorMessage { get; }

        public Organization(
            long id,
            long? serverId,
            DateTimeOffset at,
            string name,
            bool isInaccessible,
            bool isDeleted,
            DateTimeOffset? serverDeletedAt,
            SyncStatus syncStatus,
            string lastSyncErrorMessage)
        {
            // There is no default name here, unlike Client's Unnamed fallback, so a null or empty
            // name fails this guard.
            Argument.IsNotNullOrEmpty(name, nameof(name));

            Id = id;
            ServerId = serverId;
            At = at;
            Name = name;
            IsInaccessible = isInaccessible;
            IsDeleted = isDeleted;
            ServerDeletedAt = serverDeletedAt;
            SyncStatus = syncStatus;
            LastSyncErrorMessage = lastSyncErrorMessage;
        }
    }
}
