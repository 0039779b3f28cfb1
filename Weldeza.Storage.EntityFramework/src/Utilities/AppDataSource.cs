/*
 * Caches one BehaviorSubject per AppDataKey over the AppData table, so reads and observers of a
 * key share its latest value. The first Get or Observe of a key creates the subject and fills it
 * from the database, and later calls reuse it without a query. Set saves the row, then pushes the
 * saved model into the subject. Each database call opens and disposes its own context.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Reactive.Subjects;

using Weldeza.Storage.EntityFramework.Entities;
using Weldeza.Storage.EntityFramework.Mappings;
using Weldeza.Storage.EntityFramework.Extensions;
using Weldeza.Shared.Models;
using System.Reactive.Linq;
using Weldeza.Shared.Extensions;
using AppData = Weldeza.Shared.Models.AppData;

namespace Weldeza.Storage.EntityFramework.Utilities;

public class AppDataSource : IAppDataSource
{
    private readonly Dictionary<AppDataKey, BehaviorSubject<AppData>> cache = new();
    private readonly WeldezaDatabase.DbContextCreator createDbContext;

    public AppDataSource(WeldezaDatabase.DbContextCreator createDbContext)
    {
        this.createDbContext = createDbContext;
    }

    public AppData Get(AppDataKey key)
        => tryGetSubjectWithValueFromDatabase(key).Value;

    public IObservable<AppData> Observe(AppDataKey key)
        => tryGetSubjectWithValueFromDatabase(key).AsObservable();

    public void Set(AppDataKey key, string value)
    {
        using var ctx = createDbContext();

        var appData = ctx.AppData.WithKey(key);
        if (appData == null)
        {
            appData = new Entities.AppData();
            ctx.AppData.Add(appData);
        }

        appData.Key = key.ToString();
        appData.Value = value;

        ctx.SaveChanges();

        var appModel = appData.ProjectTo<AppData>();

        // The value is emitted only after SaveChanges succeeds, so observers never see an unsaved
        // value; this also creates the subject if the key was never read.
        var (subject, _) = getCachedSubject(key);
        subject.OnNext(appModel);
    }

    public void Set(AppData data)
    {
        AppDataKey key = default;
        // The string key must parse to an AppDataKey member; otherwise an exception is thrown and
        // nothing is stored.
        var parsed = EnumExtensions.TryParse(data.Key, out key);
        if (!parsed)
            throw new InvalidOperationException("AppData Source manager accepts only AppDataKey keys.");

        Set(key, data.Value);
    }

    public void Remove(AppDataKey key)
    {
        using var ctx = createDbContext();

        var appData = ctx.AppData.WithKey(key);
        if (appData == null)
            return;

        // Dropping the cached subject makes the next Get or Observe build a fresh one and reload
        // from the database.
        removeFromCache(key);

        ctx.AppData.Remove(appData);
        ctx.SaveChanges();
    }

    public void ClearUserSettingsCache()
    {
        lock (cache)
        {
            // Keys in AppDataPersistence.PersistBetweenLogins stay cached; every other subject is
            // discarded and reloaded on its next read.
            cache.Keys
                .Except(AppDataPersistence.PersistBetweenLogins)
                .ForEach(key => cache.Remove(key));
        }
    }

    private CachedSubject getCachedSubject(AppDataKey key)
    {
        lock (cache)
        {
            if (cache.TryGetValue(key, out var subject))
                return new CachedSubject(subject, true);

            // A new subject starts at null, and the false flag tells the caller it still needs
            // loading.
            var newSubject = new BehaviorSubject<AppData>(null);
            cache[key] = newSubject;
            return new CachedSubject(newSubject, false);
        }
    }

    private BehaviorSubject<AppData> tryGetSubjectWithValueFromDatabase(AppDataKey key)
    {
        var (subject, retrievedFromCache) = getCachedSubject(key);
        if (retrievedFromCache)
            return subject;

        using var ctx = createDbContext();

        var appData = ctx.AppData.WithKey(key);
        // A missing row yields null, so Get returns null for a key never stored.
        var appModel = appData?.ProjectTo<AppData>();
        subject.OnNext(appModel);

        return subject;
    }

    private void removeFromCache(AppDataKey key)
    {
        lock (cache)
            cache.Remove(key);
    }

    private record CachedSubject(BehaviorSubject<AppData> Subject, bool RetrievedFromCache);
}
