/*
 * Declares the small interfaces that the storage entities implement: a local long key, soft
 * deletion, a server id with a timestamp, and a stored sync status with error text. The sync
 * interfaces split the cycle into steps: preparing and confirming a push, recording a failed push,
 * saving a server result, and merging server data with local edits. In each generic interface, T
 * is the networking model received from the server, and the cache converts its server ids to local
 * ids.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Microsoft.EntityFrameworkCore;
using Weldeza.Shared;
using Weldeza.Shared.Models.Onboarding;
using Weldeza.Shared.Models.Networking;
using Weldeza.Shared.Extensions;
using Weldeza.Storage.EntityFramework.Queries.Sync;
using Weldeza.Shared.Models.Networking.TimeEntriesSharing;

namespace Weldeza.Storage.EntityFramework.Entities
{
    internal interface IEntity
    {
        long Id { get; set; }
    }

    internal interface IDeletableEntity : IEntity
    {
        bool IsDeleted { get; set; }
    }

    internal interface IServerEntity : IEntity
    {
        long? ServerId { get; set; }

        DateTimeOffset At { get; set; }
    }

    internal interface IDatabaseSyncable
    {
        SyncStatus SyncStatus { get; set; }
        string LastSyncErrorMessage { get; set; }
    }

    internal interface ISyncUpdatable : ISyncPushable
    {
        void PrepareForSyncing();

        void UpdateSucceeded();
    }

    internal interface ISyncPushable
    {
        void PushFailed(string errorMessage);
    }

    internal interface ISyncable<T>
    {
        void SaveSyncResult(T entity, SyncTransientEntitiesCache syncCache);
    }

    internal interface ISyncThreeWayMergeable<T>
    {
        void ThreeWayMerge(T entity, SyncTransientEntitiesCache cache);
    }

    public interface IUniqueNameEntity
    {
        string Name { get; }
    }
}
