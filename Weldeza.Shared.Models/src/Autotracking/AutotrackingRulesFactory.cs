/*
 * Builds concrete autotracking rules from a rule kind, an id and a string-to-string parameter map.
 * Each supported kind has its own builder that reads its keys by name. A missing required key
 * throws KeyNotFoundException, and a malformed number throws from int.Parse. Optional keys fall
 * back to defaults.
 */
using System;
using System.Collections.Generic;
using Weldeza.Shared;
using Weldeza.Shared.Extensions;

namespace Weldeza.Shared.Models.Autotracking
{
    public static class AutotrackingRulesFactory
    {
        public static AutotrackingRule Create(AutotrackingRuleType type, long id, Dictionary<string, string> parameters)
        {
            // Only the two kinds listed are handled. Any other value throws
            // InvalidOperationException.
            return type switch
            {
                AutotrackingRuleType.AtSpecificTime => createAtSpecificTimeRule(id, parameters),
                AutotrackingRuleType.AppTitleKeyword => createAppTitleKeywordRule(id, parameters),
                _ => throw new InvalidOperationException("Unrecognized rule type.")
            };
        }

        private static AtSpecificTimeRule createAtSpecificTimeRule(long id, Dictionary<string, string> parameters)
        {
            var timeOfDayInSeconds = parameters["TimeOfDay"];
            // Times are stored as whole seconds, so "32400" becomes 09:00:00. Parsing as int
            // rejects values outside int range.
            var timeOfDay = TimeSpan.FromSeconds(int.Parse(timeOfDayInSeconds));
            var weekDaysInJson = parameters["WeekDays"];
            var weekDays = WeekDaysCollection.Parse(weekDaysInJson);

            // Duration is optional. Without the key, the rule gets a null duration.
            TimeSpan? duration = default;
            if (parameters.ContainsKey("Duration"))
            {
                var durationInSeconds = parameters["Duration"];
                duration = TimeSpan.FromSeconds(int.Parse(durationInSeconds));
            }

            return new AtSpecificTimeRule(id, timeOfDay, weekDays, duration);
        }

        private static AppTitleKeywordRule createAppTitleKeywordRule(long id, Dictionary<string, string> parameters)
        {
            var keyword = parameters["Keyword"];
            var keywordMode = getKeywordMode(parameters);
            return new AppTitleKeywordRule(id, keyword, keywordMode);
        }
        
        /// <summary>
        /// If the key is absent, or EnumExtensions.TryParse rejects its value, the mode falls back
        /// to Contains rather than throwing.
        /// </summary>
        private static AutotrackingKeywordMode getKeywordMode(Dictionary<string, string> parameters)
        {
            if (parameters.TryGetValue("KeywordMode", out var stringMode)
                && EnumExtensions.TryParse<AutotrackingKeywordMode>(stringMode, out var mode))
            {
                return mode;
            }

            return AutotrackingKeywordMode.Contains;  // Default.
        }
    }
}
