/*
 * Defines time-entry equality by Start and Duration only, so two distinct entries covering the
 * same span count as duplicates in hash sets or Distinct.
 */
using System;
using System.Collections.Generic;
using Weldeza.Shared.Models;

namespace Weldeza.Core.Services.TimelineActivity
{
    internal class TimeEntryByTimeEqualityComparer : IEqualityComparer<TimeEntry>
    {
        public bool Equals(TimeEntry te1, TimeEntry te2)
        {
            if (ReferenceEquals(te1, te2)) return true;
            // Only one side can be null here, because two nulls already returned true above.
            if (te1 is null || te2 is null) return false;

            return te1.Start == te2.Start
                   && te1.Duration == te2.Duration;
        }

        public int GetHashCode(TimeEntry obj)
        {
            if (obj is null) return 0;
            return HashCode.Combine(obj.Start, obj.Duration);
        }
    }
}
