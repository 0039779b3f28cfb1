/*
 * Holds the activity timeline options: whether events sync, and how and over what interval entries
 * are grouped, with a default set and positional deconstruction.
 */
namespace Weldeza.Shared.Models.Settings
{
    public record ActivityTimelineSettings
    {
        public ActivityTimelineSettings(bool SyncEvents, ActivityTimelineGroupingMethod GroupingMethod, ActivityTimelineGroupingInterval GroupingInterval)
        {
            this.SyncEvents = SyncEvents;
            this.GroupingMethod = GroupingMethod;
            this.GroupingInterval = GroupingInterval;
        }

        public bool SyncEvents { get; init; }

        public ActivityTimelineGroupingMethod GroupingMethod { get; init; }

        public ActivityTimelineGroupingInterval GroupingInterval { get; init; }

        /// <summary>
        /// Builds a new instance on every read: event sync off, dynamic grouping, fifteen-minute
        /// intervals.
        /// </summary>
        public static ActivityTimelineSettings Default => new(
            false,
            ActivityTimelineGroupingMethod.Dynamic,
            ActivityTimelineGroupingInterval.FifteenMinutes);

        /// <summary>
        /// Returns the three values in constructor order for positional deconstruction.
        /// </summary>
        public void Deconstruct(out bool SyncEvents, out ActivityTimelineGroupingMethod GroupingMethod, out ActivityTimelineGroupingInterval GroupingInterval)
        {
            SyncEvents = this.SyncEvents;
            GroupingMethod = this.GroupingMethod;
            GroupingInterval = this.GroupingInterval;
        }
    }
}
