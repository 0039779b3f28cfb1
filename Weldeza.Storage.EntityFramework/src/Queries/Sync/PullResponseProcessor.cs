using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Weldeza.Shared;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Models.Networking;
using Weldeza.Shared.Models.Sync;
using Weldeza.Storage.EntityFramework.Entities;
using Weldeza.Storage.EntityFramework.Entities.TimeEntriesSharing;
using Weldeza.Storage.EntityFramework.Extensions;

namespace Weldeza.Storage.EntityFramework.Queries.Sync;

/// <summary>
/// Applies one pulled response to the local database. Kinds are saved one after another, parents
/// first, so each kind can resolve the server ids it refers to through the sync cache. An entity
/// the server has deleted and that is not stored locally is not created.
/// </summary>
internal class PullResponseProcessor
{
    private readonly WeldezaDatabase db;
    private readonly SyncTransientEntitiesCache cache;
    private readonly CurrentTimeProvider getCurrentTime;
    private readonly ISyncPullResponse.Origin origin;

    public PullResponseProcessor(
        WeldezaDatabase db,
        SyncTransientEntitiesCache cache,
        CurrentTimeProvider currentTimeProvider,
        ISyncPullResponse.Origin origin)
    {
        this.db = db;
        this.cache = cache;
        getCurrentTime = currentTimeProvider;
        this.origin = origin;
    }

    public void Process(ISyncPullResponse response)
    {
        apply(response.Organizations, db.Organizations);
        apply(response.Workspaces, db.Workspaces);
        processUser(response.User);
        apply(response.Clients, db.Clients);
        apply(response.Projects, db.Projects, projects => projects.Include(p => p.Tasks));
        apply(response.Tasks, db.Tasks);
        apply(response.Tags, db.Tags);
        processPreferences(response.Preferences);
        apply(response.Favorites, db.Favorites, favorites => favorites.Include(f => f.Tags));
        apply(response.TimeEntries?.Where(isAcceptable), db.TimeEntries,
            timeEntries => timeEntries.Include(te => te.Tags).Include(te => te.Invitees));
        apply(response.SharedTimeEntryInvitations, db.SharedTimeEntryInvitations,
            invitations => invitations.Include(i => i.Tags).Include(i => i.Invitees));
        apply(response.Goals, db.Goals,
            goals => goals.Include(g => g.Projects).Include(g => g.Tasks).Include(g => g.Tags));
    }

    /// <summary>
    /// Same rule as for pushed results: a negative duration, or a running entry that starts in
    /// the future, is not stored.
    /// </summary>
    private bool isAcceptable(INetworkingTimeEntry timeEntry)
        => timeEntry.Duration.HasValue
            ? timeEntry.Duration >= 0
            : timeEntry.Start <= getCurrentTime();

    private void apply<TServerEntity, TEntity>(
        IEnumerable<TServerEntity> serverEntities,
        DbSet<TEntity> table,
        Func<IQueryable<TEntity>, IQueryable<TEntity>> include = null)
        where TServerEntity : IIdentifiable, IDeletable
        where TEntity : class, IServerEntity, ISyncable<TServerEntity>, new()
    {
        var pulled = serverEntities?.ToList();
        if (pulled == null || pulled.None())
            return;

        var serverIds = pulled.Select(entity => entity.Id).ToList();
        var stored = (include ?? (query => query))(table)
            .WhereServerIdIn(serverIds)
            .AsEnumerable()
            .GroupBy(entity => entity.ServerId!.Value)
            .ToDictionary(group => group.Key, group => group.First());

        foreach (var serverEntity in pulled)
        {
            if (!stored.TryGetValue(serverEntity.Id, out var entity))
            {
                if (serverEntity.ServerDeletedAt.HasValue)
                    continue;

                entity = new TEntity();
                table.Add(entity);
                stored[serverEntity.Id] = entity;
            }

            entity.SaveSyncResult(serverEntity, cache);
        }

        db.SaveChanges();
        cache.AddServerIdToLocalIdMappings(stored);
    }

    /// <summary>
    /// A full pull (the local state is being rebuilt) takes the server user as it is; any other
    /// pull merges it with the user's local edits.
    /// </summary>
    private void processUser(INetworkingUser serverUser)
    {
        if (serverUser == null)
            return;

        var user = db.Users.WithServerId(serverUser.Id);
        if (user == null)
        {
            user = new User { ServerId = serverUser.Id };
            db.Users.Add(user);
        }

        if (origin == ISyncPullResponse.Origin.SyncApiAll)
            user.SaveSyncResult(serverUser, cache);
        else
            user.ThreeWayMerge(serverUser, cache);

        db.SaveChanges();
    }

    /// <summary>
    /// The server's autotracking rules replace the local ones unless local rule changes still wait
    /// to be pushed.
    /// </summary>
    private void processPreferences(INetworkingPreferences serverPreferences)
    {
        if (serverPreferences == null)
            return;

        var preferences = db.Preferences.SingleOrDefault();
        if (preferences == null)
        {
            preferences = Preferences.Default;
            db.Preferences.Add(preferences);
        }

        preferences.SaveSyncResult(serverPreferences, cache);
        db.SaveChanges();

        if (preferences.AutotrackingRulesSyncStatus == PropertySyncStatus.InSync)
            new AutotrackingRulesPullResponseProcessor(db, cache).Process(serverPreferences.AutotrackingRules);
    }
}
