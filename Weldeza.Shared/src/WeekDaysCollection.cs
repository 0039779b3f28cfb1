/*
 * Holds an unchanging set of selected weekdays, parsed from a comma-separated string. Each
 * instance owns a private HashSet copy, and Toggle builds a new instance, so Default and other
 * shared instances keep their contents. Equality is by set contents regardless of order, and
 * ToString and GetHashCode both sort by DayOfWeek value, Sunday first, so equal sets give the same
 * text and hash. Enumeration follows the HashSet's own order, not that sort.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Weldeza.Shared.Extensions;

namespace Weldeza.Shared.Models
{
    public class WeekDaysCollection : IEnumerable<DayOfWeek>, IEquatable<WeekDaysCollection>
    {
        public static WeekDaysCollection Default { get; }
            = new(new HashSet<DayOfWeek>()
            {
                    DayOfWeek.Monday,
                    DayOfWeek.Tuesday,
                    DayOfWeek.Wednesday,
                    DayOfWeek.Thursday,
                    DayOfWeek.Friday
            });

        private readonly HashSet<DayOfWeek> days = new HashSet<DayOfWeek>();

        public bool Sunday => days.Contains(DayOfWeek.Sunday);
        public bool Monday => days.Contains(DayOfWeek.Monday);
        public bool Tuesday => days.Contains(DayOfWeek.Tuesday);
        public bool Wednesday => days.Contains(DayOfWeek.Wednesday);
        public bool Thursday => days.Contains(DayOfWeek.Thursday);
        public bool Friday => days.Contains(DayOfWeek.Friday);
        public bool Saturday => days.Contains(DayOfWeek.Saturday);
        public int DaysSelected => days.Count;
        /// <summary>
        /// Exact-set check: {Saturday, Sunday} gives true, but adding Monday makes the count 3 and
        /// the result false.
        /// </summary>
        public bool IsWeekendOnly => days.Count == 2 && Saturday && Sunday;
        public bool Everyday => days.Count == 7;
        /// <summary>
        /// Count 5 with neither weekend day leaves exactly Monday to Friday, the same set as
        /// Default.
        /// </summary>
        public bool IsWeekDaysOnly => days.Count == 5 && !Saturday && !Sunday;

        public static WeekDaysCollection Parse(string storageValue)
        {
            // Null returns the shared Default instance, whereas an empty string yields an empty
            // collection because RemoveEmptyEntries leaves nothing to parse.
            if (storageValue == null)
                return Default;

            var daysString = storageValue.Split(',', StringSplitOptions.RemoveEmptyEntries);
            // Case is ignored and duplicates collapse, so "monday,Monday" gives one day.
            var daysHash = daysString.Select(name => name.Parse<DayOfWeek>(ignoreCase: true)).ToHashSet();
            return new(daysHash);
        }

        private WeekDaysCollection(HashSet<DayOfWeek> days)
        {
            // Copies the incoming set, so later changes to the caller's HashSet do not reach this
            // instance.
            this.days = days.ToHashSet();
        }

        /// <summary>
        /// Values outside the seven defined days, such as (DayOfWeek)7, throw instead of returning
        /// false.
        /// </summary>
        public bool IsSelected(DayOfWeek day)
            => day switch
            {
                DayOfWeek.Sunday => Sunday,
                DayOfWeek.Monday => Monday,
                DayOfWeek.Tuesday => Tuesday,
                DayOfWeek.Wednesday => Wednesday,
                DayOfWeek.Thursday => Thursday,
                DayOfWeek.Friday => Friday,
                DayOfWeek.Saturday => Saturday,
                _ => throw new InvalidOperationException("Invalid day.")
            };

        public WeekDaysCollection Toggle(DayOfWeek day)
        {
            // Works on a copy, so toggling Monday on Default returns Tuesday to Friday and leaves
            // Default unchanged.
            var newDays = days.ToHashSet();
            if (newDays.Contains(day))
                newDays.Remove(day);
            else
                newDays.Add(day);
            return new WeekDaysCollection(newDays);
        }

        public Dictionary<DayOfWeek, bool> AsStateMap()
            => Enum.GetValues<DayOfWeek>().ToDictionary(day => day, day => days.Contains(day));

        public override string ToString()
            => days.OrderBy(CommonFunctions.Identity).Join(",");

        public override bool Equals(object obj)
            => obj is WeekDaysCollection two && Equals(two);

        public bool Equals(WeekDaysCollection other)
            => other != null && days.SetEquals(other.days);

        /// <summary>
        /// Days are added in sorted order, so equal contents always give the same hash.
        /// </summary>
        public override int GetHashCode()
        {
            var hash = new HashCode();
            foreach (var day in days.OrderBy(CommonFunctions.Identity))
                hash.Add(day);
            return hash.ToHashCode();
        }

        public IEnumerator<DayOfWeek> GetEnumerator()
            => days.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            => days.GetEnumerator();

        /// <summary>
        /// ReferenceEquals also covers both sides being null.
        /// </summary>
        public static bool operator ==(WeekDaysCollection left, WeekDaysCollection right)
        {
            if (ReferenceEquals(left, right))
                return true;

            if (left is null || right is null)
                return false;

            return left.Equals(right);
        }

        public static bool operator !=(WeekDaysCollection left, WeekDaysCollection right)
            => !(left == right);
    }
}
