/*
 * Defines the EF Core value converters that map domain types to database columns, mostly strings
 * or 64-bit numbers, and the string parsers they use. ConvertAllPropertiesOfType applies a map of
 * type to converter to the matching properties of the model's entity types. Sets are stored
 * comma-separated. Dictionaries are stored as newline-separated key=value lines: a line with no
 * '=' goes under a fixed fallback key, and repeated keys are merged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Weldeza.Shared;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Models;

namespace Weldeza.Storage.EntityFramework.Utilities
{
    internal static class ValueConversions
    {
        /// <summary>
        /// Key given to a dictionary line that has no '='. Several such lines merge under it like
        /// any repeated key.
        /// </summary>
        private const string invalidDictionaryEntryKey = "InvalidEntry";

        /// <summary>
        /// Stored as milliseconds since the Unix epoch, so sub-millisecond precision and the
        /// original offset are not kept; values read back have a zero offset.
        /// </summary>
        public static readonly ValueConverter<DateTimeOffset, long> DateTimeOffsetToUnixMilliseconds =
            new ValueConverter<DateTimeOffset, long>(date => date.ToUnixTimeMilliseconds(),
                millis => DateTimeOffset.FromUnixTimeMilliseconds(millis));

        public static readonly ValueConverter<TimeFormat, string> TimeFormatToString =
            new ValueConverter<TimeFormat, string>(timeFormat => timeFormat.ToString(),
                value => TimeFormat.Parse(value, true));

        public static readonly ValueConverter<DateFormat, string> DateFormatToString =
            new ValueConverter<DateFormat, string>(dateFormat => dateFormat.ToString(),
                value => DateFormat.Parse(value, true));

        public static readonly ValueConverter<Email, string> EmailToString =
            new ValueConverter<Email, string>(email => email.ToString(),
                value => Email.From(value));

        public static readonly ValueConverter<TimeSpan, long> TimeSpanToTicks =
            new ValueConverter<TimeSpan, long>(timeSpan => timeSpan.Ticks, value => new TimeSpan(value));

        /// <summary>
        /// For example, the set {1, 2, 3} is stored as "1,2,3" in the set's enumeration order and
        /// read back through ToIds.
        /// </summary>
        public static readonly ValueConverter<HashSet<long>, string> IdsToString =
            new ValueConverter<HashSet<long>, string>(ids => string.Join(',', ids), value => value.ToIds());

        /// <summary>
        /// For example, {a: "1", b: "2"} becomes "a=1\nb=2"; an empty dictionary becomes an empty
        /// string, which reads back as an empty dictionary.
        /// </summary>
        public static readonly ValueConverter<Dictionary<string, string>, string> DictionaryToString =
            new ValueConverter<Dictionary<string, string>, string>(dict => string.Join("\n", dict.Select(entry => entry.Key + "=" + entry.Value)), value => value.ToDictionary());

        /// <summary>
        /// Each value is written with the enum's ToString, comma-separated, and read back through
        /// ToPermissions; an empty set is stored as an empty string.
        /// </summary>
        public static readonly ValueConverter<HashSet<OrganizationPermission>, string> OrganizationPermissionsToString =
            new ValueConverter<HashSet<OrganizationPermission>, string>(permissions => string.Join(",", permissions), value => value.ToPermissions<OrganizationPermission>());

        public static readonly ValueConverter<HashSet<WorkspacePermission>, string> WorkspacePermissionsToString =
            new ValueConverter<HashSet<WorkspacePermission>, string>(permissions => string.Join(",", permissions), value => value.ToPermissions<WorkspacePermission>());

        public static readonly ValueConverter<HashSet<ProjectPermission>, string> ProjectPermissionsToString =
            new ValueConverter<HashSet<ProjectPermission>, string>(permissions => string.Join(",", permissions), value => value.ToPermissions<ProjectPermission>());

        public static readonly ValueConverter<HashSet<FavoritePermission>, string> FavoritePermissionsToString =
            new ValueConverter<HashSet<FavoritePermission>, string>(permissions => string.Join(",", permissions), value => value.ToPermissions<FavoritePermission>());

        public static readonly ValueConverter<HashSet<GoalPermission>, string> GoalPermissionsToString =
            new ValueConverter<HashSet<GoalPermission>, string>(permissions => string.Join(",", permissions), value => value.ToPermissions<GoalPermission>());

        public static readonly ValueConverter<HashSet<WorkspaceFeatureId>, string> WorkspaceFeaturesToString =
            new ValueConverter<HashSet<WorkspaceFeatureId>, string>(features => string.Join(",", features), value => value.ToPermissions<WorkspaceFeatureId>());

        public static readonly ValueConverter<HotKey, string> HotKeyToString =
            new ValueConverter<HotKey, string>(hotKey => hotKey.ToString(), value => HotKey.Parse(value, true));

        public static readonly ValueConverter<TimeOfDayPeriod, string> TimeOfDayPeriodToString =
            new ValueConverter<TimeOfDayPeriod, string>(timeOfDayPeriod => timeOfDayPeriod.ToString(), value => TimeOfDayPeriod.Parse(value, true));

        public static readonly ValueConverter<WeekDaysCollection, string> WeekDaysCollectionToString =
            new ValueConverter<WeekDaysCollection, string>(weekDaysCollection => weekDaysCollection.ToString(), value => WeekDaysCollection.Parse(value));

        /// <summary>
        /// Entity types that are themselves keys of the map are skipped. In each remaining entity
        /// type, every public instance property whose exact CLR type is a key gets that converter.
        /// So a nullable or derived type only matches if it has its own entry.
        /// </summary>
        public static void ConvertAllPropertiesOfType(this ModelBuilder modelBuilder,
            Dictionary<Type, ValueConverter> converters)
        {
            // The entity list is copied before the loop, so configuring properties does not change
            // the collection being enumerated.
            foreach (var entityType in modelBuilder.Model.GetEntityTypes().Where(e => !converters.ContainsKey(e.ClrType)).ToList())
            {
                var properties = entityType.ClrType.GetProperties().Where(p => converters.ContainsKey(p.PropertyType));
                foreach (var property in properties)
                {
                    modelBuilder.Entity(entityType.Name).Property(property.Name).HasConversion(converters[property.PropertyType]);
                }
            }
        }

        /// <summary>
        /// Empty entries are dropped, so "" and "1,,2" both parse. Any non-numeric part makes
        /// long.Parse throw FormatException, and duplicates collapse in the set.
        /// </summary>
        public static HashSet<long> ToIds(this string commaSeparatedIds)
            => commaSeparatedIds
                .Split(',', StringSplitOptions.RemoveEmptyEntries)
                .Select(long.Parse)
                .ToHashSet();

        /// <summary>
        /// Whitespace-only input yields an empty dictionary. Empty lines are kept and become empty
        /// values under the fallback key. Values of a repeated key are combined with '\n', so
        /// "a=1\na=2" gives a → "1\n2".
        /// </summary>
        public static Dictionary<string, string> ToDictionary(this string properties)
        {
            if (string.IsNullOrWhiteSpace(properties))
                return new Dictionary<string, string>();

            return properties.Split('\n', StringSplitOptions.None)
                .Select(toKeyValuePair)
                .GroupBy(entry => entry.Key,
                    (key, entries) => new KeyValuePair<string, string>(
                        key,
                        entries.Select(e => e.Value).Join("\n")))
                .ToDictionary();
        }

        /// <summary>
        /// Each non-empty entry is parsed into T and the set drops duplicates; an entry T can't
        /// parse makes the call fail.
        /// </summary>
        public static HashSet<T> ToPermissions<T>(this string commaSeparatedIds) where T : struct, Enum
            => commaSeparatedIds
                .Split(',', StringSplitOptions.RemoveEmptyEntries)
                .Select(value => value.Parse<T>(true))
                .ToHashSet();

        private static KeyValuePair<string, string> toKeyValuePair(string value)
        {
            // Splits at the first '=', so "a=b=c" gives key "a" and value "b=c". A line with no
            // '=' keeps its whole text as the value under the fallback key.
            var indexOfAssignment = value.IndexOf('=');
            return indexOfAssignment >= 0
                ? new KeyValuePair<string, string>(value[..indexOfAssignment], value[(indexOfAssignment + 1)..])
                : new KeyValuePair<string, string>(invalidDictionaryEntryKey, value);
        }
    }
}
