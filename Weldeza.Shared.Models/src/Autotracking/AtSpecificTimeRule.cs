/*
 * Defines an autotracking rule fixed to a time of day on a set of week days, with an optional
 * duration. It passes all three values to the clone hook and compares them before the shared base
 * fields.
 */
using System;
using Weldeza.Shared;

namespace Weldeza.Shared.Models.Autotracking
{
    public sealed class AtSpecificTimeRule : AutotrackingRule
    {
        public override AutotrackingRuleType Type => AutotrackingRuleType.AtSpecificTime;

        public TimeSpan TimeOfDay { get; set; }

        public WeekDaysCollection WeekDays { get; set; }

        /// <summary>
        /// Null means the rule has no duration.
        /// </summary>
        public TimeSpan? Duration { get; set; }

        public AtSpecificTimeRule(long id, TimeSpan timeOfDay, WeekDaysCollection weekDays, TimeSpan? duration)
            : base(id)
        {
            TimeOfDay = timeOfDay;
            WeekDays = weekDays;
            Duration = duration;
        }

        protected override AutotrackingRule CloneRule()
            => new AtSpecificTimeRule(Id, TimeOfDay, WeekDays, Duration);

        public override bool Equals(AutotrackingRule? rule)
        {
            if (rule is not AtSpecificTimeRule atSpecificTimeRule)
                return false;

            // The comparison of nullable durations is lifted, so two rules without a duration are
            // equal, and a null never equals a set duration.
            return TimeOfDay == atSpecificTimeRule.TimeOfDay
                && WeekDays == atSpecificTimeRule.WeekDays
                && Duration == atSpecificTimeRule.Duration
                && base.Equals(rule);
        }
    }
}
