/*
 * Query factory for PostHog events kept locally. It stores one event, reads the stored list, and
 * updates a batch by database id with one success flag shared by the whole batch.
 */
using System.Collections.Immutable;
using System.Reactive;
using System.Threading.Tasks;
using Weldeza.Shared.Analytics.PostHog;
using Weldeza.Shared.Models.Analytics;

namespace Weldeza.Storage.Queries
{
    public interface IAnalyticsDatabaseQueryFactory
    {
        IQuery<Task<Unit>> StoreUnsentPostHogMessage(PostHogEvent postHogEventMessage);
        IQuery<Task<ImmutableList<UnsentPostHogMessage>>> GetUnsentPostHogMessages();
        IQuery<Task<Unit>> UpdateUnsentPostHogMessages(long[] databaseIds, bool isSuccess);
    }
}
