/*
 * An analytics event carrying a single flag that tells whether the project was available.
 */
namespace Weldeza.Shared.Models.Analytics
{
    using Weldeza.Shared.Analytics;

    public sealed record UpdateTimeEntryForeignKeyConstraintFailed(bool IsProjectAvailable) : IAnalyticsEvent;
}
