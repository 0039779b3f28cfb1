/*
 * Publishes the news that applies to this app: on a six-hour timer it fetches the news list,
 * prunes saved seen-news entries for items no longer fetched, and keeps only items active for this
 * release channel, app version and the current time. That one shared stream feeds the item list,
 * the any-news flag and the unread flag. The unread flag also needs the saved seen-news settings
 * and a stored last-check timestamp. The constructor subscribes once so the timer and fetch run
 * even with no outside subscriber. Dispose ends that.
 */
using System;
using System.Collections.Immutable;
using System.Globalization;
using System.Linq;
using System.Reactive.Linq;
using Weldeza.Core.Interactors;
using Weldeza.Networking.NewsApi;
using Weldeza.Shared;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Settings;
using Weldeza.Storage;
using Weldeza.Storage.Settings;

namespace Weldeza.Core.Services
{
    public class NewsService : INewsService, IDisposable
    {
        /// <summary>
        /// Fallback last-check time, used and written to storage the first time no stored timestamp
        /// comes back.
        /// </summary>
        private readonly DateTimeOffset defaultLastCheck = DateTimeOffset.Parse("2022-01-01", CultureInfo.InvariantCulture);

        private readonly ITimeService timeService;
        private readonly IAppDataSource appDataSource;
        private readonly ILocalSettings localSettings;
        private readonly IPlatformInfo platformInfo;
        private readonly ReleaseChannel releaseChannel;

        private readonly IDisposable accessibleNewsSubscription;

        public IObservable<ImmutableList<NewsItem>> AccessibleNews { get; }

        public IObservable<bool> HasNews { get; }

        public IObservable<bool> HasUnreadNews { get; }

        public NewsService(IInteractorFactory interactorFactory, INewsApi newsApi, ITimeService timeService,
            IAppDataSource appDataSource, ILocalSettings localSettings, IPlatformInfo platformInfo)
        {
            this.timeService = timeService;
            this.appDataSource = appDataSource;
            this.localSettings = localSettings;
            this.platformInfo = platformInfo;
            releaseChannel = platformInfo.ReleaseChannel;

            // Pruning runs before filtering and gets the full fetched list, so seen marks survive
            // for items that are still fetched but not active now.
            var accessibleNewsWithMetadata = timeService
                .ObserveInterval(TimeSpan.FromHours(6), true)
                .SelectMany(_ => newsApi.FetchNews())
                .Do(removeObsoleteLocalNewsItems)
                .Select(retainAccessibleNews)
                .ShareReplay(1);

            AccessibleNews = accessibleNewsWithMetadata.Select(convertToNewsItems);

            var seenNews = interactorFactory.LocalSettings.ObserveSeenNewsSettings().Execute();

            HasNews = accessibleNewsWithMetadata
                .Select(news => news.Any());

            // Re-evaluated whenever either the filtered news or the seen-news settings emit.
            HasUnreadNews = accessibleNewsWithMetadata
                .CombineLatest(seenNews, containsNewAccessibleNews);

            // Held only so Dispose can stop the timer-driven fetching.
            accessibleNewsSubscription = accessibleNewsWithMetadata.Subscribe();
        }

        /// <summary>
        /// Stores the current time as Unix milliseconds text; later unread checks test item
        /// activity at this stored moment instead of the default.
        /// </summary>
        public void ResetLastNewsCheckTimestamp()
        {
            appDataSource.Set(
                AppDataKey.LastNewsCheck,
                timeService.CurrentDateTime.ToUnixTimeMilliseconds().ToString());
        }

        public void MarkAsSeen(NewsItem item)
        {
            // When the item is already seen, the early return skips saving.
            var seenNews = localSettings.SeenNews.CurrentValue;

            if (seenNews.IsSeen(item.Id))
                return;

            seenNews.MarkAsSeen(item.Id);

            localSettings.SeenNews.Save(seenNews);
        }

        private ImmutableList<NewsItem> convertToNewsItems(ImmutableList<NewsItemWithMetadata> news)
            => news.Select(item => new NewsItem(item.Id, item.Title, item.Url)).ToImmutableList();

        private ImmutableList<NewsItemWithMetadata> retainAccessibleNews(ImmutableList<NewsItemWithMetadata> news)
            => news.Where(item => isNewsItemActive(item, timeService.CurrentDateTime)).ToImmutableList();

        /// <summary>
        /// Each item here already passed the activity test at the current time, so an unseen item
        /// counts only if it was also active at the stored last check.
        /// </summary>
        private bool containsNewAccessibleNews(ImmutableList<NewsItemWithMetadata> news, SeenNewsSettings seenNews)
        {
            var lastCheck = getOrCreateDefaultLastCheck();

            return news
                .Where(item => !seenNews.IsSeen(item.Id))
                .Any(item => isNewsItemActive(item, lastCheck));
        }

        private DateTimeOffset getOrCreateDefaultLastCheck()
        {
            // A stored value is read as Unix-millisecond text, the same form the setters write.
            var lastCheck = appDataSource.Get(AppDataKey.LastNewsCheck)?.AsDateTimeOffset();

            // Writing the default back means later calls find a stored value.
            if (lastCheck == null)
            {
                lastCheck = defaultLastCheck;
                appDataSource.Set(AppDataKey.LastNewsCheck, lastCheck?.ToUnixTimeMilliseconds().ToString());
            }

            return lastCheck.Value;
        }

        /// <summary>
        /// All three checks must pass.
        /// </summary>
        private bool isNewsItemActive(NewsItemWithMetadata item, DateTimeOffset timestamp)
            => item.IsActiveForChannel(releaseChannel)
            && item.IsActiveForVersion(platformInfo.Version)
            && item.IsActiveAtTimestamp(timestamp);
        
        private void removeObsoleteLocalNewsItems(ImmutableList<NewsItemWithMetadata> news)
        {
            // The IDs are taken from the full fetched list, not the filtered one.
            var knownNews = news.Select(item => item.Id);
            var seenNews = localSettings.SeenNews.CurrentValue;
            seenNews.RemoveObsoleteLocalNewsItems(knownNews);
            // Saved on every fetch, whether or not anything was removed.
            localSettings.SeenNews.Save(seenNews);
        }

        public void Dispose()
        {
            accessibleNewsSubscription.Dispose();
        }
    }
}
