/*
 * Builds an immutable view-model for one block of the activity timeline, computing its display
 * strings and intensity once in the constructor from raw times and durations. Which duration is
 * shown, and how intensity is set, depend on the grouping method. Equality and hashing compare
 * only layout values and display strings.
 */
using Weldeza.Shared.Models.TimelineActivity;
using ReactiveUI;
using System;
using System.Reactive;
using Weldeza.Shared.Extensions;
using Weldeza.Shared;
using System.Collections.Generic;
using Weldeza.Shared.Models.Settings;
using Weldeza.Core.Desktop.UI.Transformations;
using System.Collections.Immutable;

namespace Weldeza.Core.Desktop.UI.ViewModels
{
    public class TimelineChunk : ReactiveObject
    {
        public double Height { get; }

        public double VerticalOffset { get; }

        public TimelineEventsDynamicClusterType DynamicClusterType { get; }

        public ImmutableList<TimelineChunkFilenameGroup> Items { get; }

        public DateTimeOffset Start { get; }

        public string Timeframe { get; }

        public TimeSpan TotalDuration { get; }

        public string FormattedDuration { get; }

        public string ActiveTime { get; }

        public double Intensity { get; }

        public ActivityTimelineGroupingMethod GroupingMethod { get; }

        public ReactiveCommand<TimelineChunk, Unit> CopyAsTimeEntry { get; }

        public TimelineChunk(
            ReactiveCommand<TimelineChunk, Unit> copyAsTimeEntryCommand,
            double height,
            double verticalOffset,
            TimelineEventsDynamicClusterType dynamicType,
            DateTimeOffset start,
            DateTimeOffset end,
            TimeSpan totalDuration,
            TimeSpan duration,
            IEnumerable<TimelineChunkFilenameGroup> filenameGroups,
            TimeFormat timeOfDayFormat,
            DurationFormat durationFormat,
            ActivityTimelineGroupingMethod groupingMethod
        )
        {
            Height = height;
            VerticalOffset = verticalOffset;
            DynamicClusterType = dynamicType;
            Start = start;
            // Dynamic clusters show the whole span they cover, while other grouping methods show
            // only the active duration.
            TotalDuration = groupingMethod == ActivityTimelineGroupingMethod.Dynamic
                ? totalDuration
                : duration;
            GroupingMethod = groupingMethod;

            FormattedDuration = TotalDuration.ToFormattedString(durationFormat);
            Timeframe = $"{start.ToFormattedString(timeOfDayFormat.Format)} - {end.ToFormattedString(timeOfDayFormat.Format)}";

            // TimeSpan division yields a double, so 15 active minutes in a 60-minute total gives
            // 0.25, which P0 renders as a whole percent such as 25%. A zero total gives NaN or
            // Infinity rather than throwing.
            var activeTime = duration / totalDuration;
            // With no filename groups the text is forced to 0%, whatever the ratio is.
            ActiveTime = filenameGroups.None() ? "0%" : $"{activeTime:P0}";

            // Only fixed grouping scales intensity by the active fraction; every other method uses
            // full intensity 1.
            Intensity = groupingMethod == ActivityTimelineGroupingMethod.Fixed
                ? activeTime
                : 1;

            Items = filenameGroups.ToImmutableList();
            CopyAsTimeEntry = copyAsTimeEntryCommand;
        }

        /// <summary>
        /// Items, Start, Intensity, GroupingMethod and the command are not compared, so chunks with
        /// matching layout and text count as equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == this)
                return true;

            if (!(obj is TimelineChunk other))
                return false;

            return Height == other.Height
                && VerticalOffset == other.VerticalOffset
                && DynamicClusterType == other.DynamicClusterType
                && Timeframe == other.Timeframe
                && FormattedDuration == other.FormattedDuration
                && ActiveTime == other.ActiveTime;
        }

        /// <summary>
        /// Combines exactly the fields that Equals compares, so equal chunks always share a hash
        /// code.
        /// </summary>
        public override int GetHashCode()
            => HashCode.Combine(
                Height,
                VerticalOffset,
                DynamicClusterType,
                Timeframe,
                FormattedDuration,
                ActiveTime);
    }
}
