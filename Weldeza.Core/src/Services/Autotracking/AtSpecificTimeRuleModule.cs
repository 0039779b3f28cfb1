/*
 * Watches the clock for at-specific-time rules. When the module has any rules, every current time
 * the time service emits is passed to onTick, and that subscription is added to the base class's
 * Disposable, so disposing the module ends it. The helpers below check one rule against a time and
 * turn a rule into a creation request tagged AtSpecificTime.
 */
using System;
using Weldeza.Shared;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Models.Autotracking;
using System.Collections.Immutable;
using System.Reactive.Linq;

namespace Weldeza.Core.Services.Autotracking
{
    public sealed partial class AtSpecificTimeRuleModule : AutotrackingModule<AtSpecificTimeRule>
    {
        public AtSpecificTimeRuleModule(
            ImmutableList<AtSpecificTimeRule> rules,
            IAutotrackingRuleTriggerReceiver autotrackingService,
            ITimeService timeService)
            : base(rules, autotrackingService)
        {
            // With no rules, nothing is subscribed, and disposing the module only disposes an
            // empty container.
            if (Rules.Count == 0) return;

            timeService.CurrentDateTimeObservable
                .Subscribe(onTick)
                .DisposedBy(Disposable);
        }

        private AutotrackingTimeEntryCreationRequest creationRequest(AtSpecificTimeRule rule) =>
            new AutotrackingTimeEntryCreationRequest(
                rule.Id,
                AutotrackingRuleType.AtSpecificTime,
                rule.Description,
                rule.ProjectId,
                rule.TaskId,
                rule.TagsIds,
                rule.IsBillable,
                rule.Duration,
                rule.SkipWhenTimerIsRunning,
                rule.StartWithoutConfirmation,
                rule.ToString());

        /// <summary>
        /// A match must be exact to the second in local time. For example, a tick at 09:30:00.750
        /// becomes 09:30:00 and matches a 09:30:00 rule, while 09:30:01 does not. If no tick falls
        /// within that second, the rule cannot match that day.
        /// </summary>
        private bool isRuleConditionSatisfied(DateTimeOffset currentTime, AtSpecificTimeRule rule)
        {
            currentTime = currentTime.ToLocalTime();
            var currentDay = currentTime.DayOfWeek;
            var currentTimeToTime = new TimeSpan(currentTime.Hour, currentTime.Minute, currentTime.Second);

            if (rule.TimeOfDay != currentTimeToTime)
                return false;
            if (!rule.WeekDays.IsSelected(currentDay))
                return false;
            return true;
        }
    }
}
