/*
 * Exposes the accessible news items and whether any news or unread news exist. Callers can also
 * mark an item as seen and reset the last news check timestamp.
 */
using System;
using System.Collections.Immutable;
using Weldeza.Networking.NewsApi;

namespace Weldeza.Core.Services
{
    public interface INewsService
    {
        IObservable<ImmutableList<NewsItem>> AccessibleNews { get; }
        IObservable<bool> HasNews { get; }
        IObservable<bool> HasUnreadNews { get; }
        void ResetLastNewsCheckTimestamp();
        void MarkAsSeen(NewsItem item);
    }
}
