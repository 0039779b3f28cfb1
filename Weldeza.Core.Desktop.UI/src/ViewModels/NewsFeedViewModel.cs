/*
 * Keeps a news list and a nullable selected index in two BehaviorSubjects, both fed from the news
 * service's accessible news. Next and previous commands step the index, and their can-execute
 * states come from combining the list with the index. The current item and the paging label are
 * derived from the same pair and delivered on the main scheduler. Each item emitted from NewsItem
 * is passed to MarkAsSeen. Both service subscriptions are held in one CompositeDisposable and
 * released in Dispose.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ReactiveUI;
using Weldeza.Core.Services;
using Weldeza.Core.Desktop.UI.ViewModels.Base;
using Weldeza.Networking.NewsApi;
using Weldeza.Shared;
using Weldeza.Shared.Extensions.Reactive;
using Weldeza.Shared.Extensions;

namespace Weldeza.Core.Desktop.UI.ViewModels
{
    public class NewsFeedViewModel : ReactiveObject, ILoadableViewModel, IDisposable
    {
        private readonly CompositeDisposable disposable = new CompositeDisposable();
        /// <summary>
        /// Null means no selection, which is the state for an empty list.
        /// </summary>
        private readonly BehaviorSubject<int?> selectedIndex = new BehaviorSubject<int?>(null);
        private readonly BehaviorSubject<ImmutableList<NewsItem>> news = new BehaviorSubject<ImmutableList<NewsItem>>(ImmutableList<NewsItem>.Empty);

        public ReactiveCommand<Unit, Unit> OpenNewsFeedWindow { get; }
        public ReactiveCommand<Unit, Unit> ShowNextItem { get; }
        public ReactiveCommand<Unit, Unit> ShowPreviousItem { get; }

        public IObservable<ImmutableList<NewsItem>> News { get; private set; }
        public IObservable<bool> HasNews { get; private set; }
        public IObservable<bool> HasUnreadNews { get; private set; }
        public IObservable<string> CurrentNewsItemLabel { get; private set; }
        public IObservable<NewsItem> NewsItem { get; }

        public NewsFeedViewModel(
            INewsService newsService,
            ISchedulerProvider schedulerProvider)
        {
            News = news.AsObservable();

            OpenNewsFeedWindow = ReactiveCommand.Create(newsService.ResetLastNewsCheckTimestamp);

            var hasNextItem = news.CombineLatest(selectedIndex, canSelectNext);
            var hasPreviousItem = news.CombineLatest(selectedIndex, canSelectPrevious);

            ShowNextItem = ReactiveCommand.Create(selectNextItem, hasNextItem);
            ShowPreviousItem = ReactiveCommand.Create(selectPreviousItem, hasPreviousItem);

            // WithLatestFrom fires only when a new list arrives, never on index changes, and pulls
            // the index into range for that list. This subscription is made before the one that
            // feeds the news subject. With a source that notifies subscribers in order, the index
            // is therefore corrected before the new list reaches selectedItem, which indexes
            // without a bounds check.
            newsService.AccessibleNews
                .WithLatestFrom(selectedIndex, normalizeSelectedIndex)
                .DistinctUntilChanged()
                .Subscribe(selectedIndex)
                .DisposeWith(disposable);

            newsService.AccessibleNews
                .Subscribe(news)
                .DisposeWith(disposable);

            HasNews = newsService.HasNews;
            HasUnreadNews = newsService.HasUnreadNews;

            // WhereNotNull drops the empty and no-selection cases, so only real items reach
            // MarkAsSeen.
            NewsItem = News
                .CombineLatest(selectedIndex, selectedItem)
                .WhereNotNull()
                .Do(newsService.MarkAsSeen)
                .ObserveOn(schedulerProvider.MainScheduler);

            CurrentNewsItemLabel = News
                .CombineLatest(selectedIndex, getCurrentNewsItemLabel)
                .ObserveOn(schedulerProvider.MainScheduler);
        }

        private string getCurrentNewsItemLabel(ImmutableList<NewsItem> news, int? selectedIndex)
        {
            // Shows a 1-based position, for example index 0 of 4 items formats with 1 and 4.
            return (news.Any())
                ? string.Format(Resources.NewsPaging, selectedIndex + 1, news.Count)
                : Resources.NoNewsAvailable;
        }

        private static NewsItem selectedItem(ImmutableList<NewsItem> news, int? selectedIndex)
        {
            if (news.IsEmpty)
                return null;

            if (selectedIndex == null)
                return null;

            return news[selectedIndex.Value];
        }

        /// <summary>
        /// Relies on the command's can-execute gate to keep the index in range, for example index 1
        /// becomes 0.
        /// </summary>
        private void selectPreviousItem() => selectedIndex.OnNext(selectedIndex.Value - 1);

        private void selectNextItem() => selectedIndex.OnNext(selectedIndex.Value + 1);

        private static bool canSelectPrevious(ImmutableList<NewsItem> news, int? selectedIndex)
        {
            if (news.IsEmpty)
                return false;

            // A null index compares as false, so previous stays disabled until something is
            // selected.
            return selectedIndex > 0;
        }

        private static bool canSelectNext(ImmutableList<NewsItem> news, int? selectedIndex)
        {
            if (news.IsEmpty)
                return false;

            // A null index counts as 0. With 3 items, index 2 gives 2 < 2, which is false, so next
            // is disabled on the last item.
            return selectedIndex.GetValueOrDefault() < news.Count - 1;
        }

        /// <summary>
        /// For 3 items, a null index becomes 0 and an index of 5 is clamped to 2. An empty list
        /// always resets the index to null.
        /// </summary>
        private static int? normalizeSelectedIndex(ImmutableList<NewsItem> news, int? selectedIndex)
        {
            if (news.IsEmpty)
                return null;

            if (selectedIndex == null)
                return 0;
            
            return selectedIndex.Value.Clamp(0, news.Count - 1);
        }

        public void Dispose()
        {
            disposable.Dispose();
        }
    }
}
