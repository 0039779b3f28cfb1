using Microsoft.EntityFrameworkCore.ChangeTracking;
using Weldeza.Shared.Models;

namespace Weldeza.Storage.EntityFramework.Utilities
{
    /// <summary>
    /// Compares week-day selections by the days they hold; the snapshot is a parsed copy.
    /// </summary>
    internal class WeekDaysCollectionValueComparer : ValueComparer<WeekDaysCollection>
    {
        public WeekDaysCollectionValueComparer()
            : base(
                (left, right) => left == right,
                days => days == null ? 0 : days.GetHashCode(),
                days => days == null ? null : WeekDaysCollection.Parse(days.ToString()))
        {
        }
    }
}
