using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Weldeza.Shared.Analytics
{
    public static class AnalyticsEventExtensions
    {
        private const string eventSuffix = "Event";

        /// <summary>
        /// The type name without a trailing "Event": LogInEvent gives "LogIn".
        /// </summary>
        public static string GetName(this IAnalyticsEvent analyticsEvent)
        {
            var name = analyticsEvent.GetType().Name;
            return name.EndsWith(eventSuffix) && name.Length > eventSuffix.Length
                ? name[..^eventSuffix.Length]
                : name;
        }

        /// <summary>
        /// Every public readable instance property by name (renamed through renameProperty when
        /// given), its value as invariant text; null values become empty strings.
        /// </summary>
        public static Dictionary<string, string> ToPropertyMap(
            this IAnalyticsEvent analyticsEvent,
            Func<string, IAnalyticsEvent, string> renameProperty = null)
            => analyticsEvent.GetType()
                .GetProperties()
                .Where(property => property.CanRead && property.GetIndexParameters().Length == 0
                    && property.Name != "EqualityContract")
                .ToDictionary(
                    property => renameProperty?.Invoke(property.Name, analyticsEvent) ?? property.Name,
                    property => Convert.ToString(property.GetValue(analyticsEvent), CultureInfo.InvariantCulture) ?? string.Empty);
    }
}
