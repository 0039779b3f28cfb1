/*
 * Creates view models for autotracking rules and holds the context they need. The constructor
 * subscribes to user and preference changes, keeping the latest start of the week and time-of-day
 * format in behavior subjects. Rules created here get ids from a counter that counts down from
 * zero. Each view model receives whatever edit command is cached at the moment it is built, so
 * view models created before CacheEditCommand get null.
 */
using System;
using System.Linq;
using ReactiveUI;
using System.Collections.Immutable;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Weldeza.Core.Desktop.UI.ViewModels;
using Weldeza.Core.Desktop.UI.ViewModels.Autotracking;
using Weldeza.Core.Interactors;
using Weldeza.Shared;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Autotracking;

namespace Weldeza.Core.Desktop.UI.Services.Autotracking
{
    internal class AutotrackingRuleViewModelFactory : IAutotrackingRuleViewModelFactory
    {
        /// <summary>
        /// Each read decrements the counter and returns the new value, so successive rules get -1,
        /// -2, -3 and so on; because the getter has this side effect, it must be read exactly once
        /// per rule.
        /// </summary>
        private long nextId
        {
            get
            {
                var id = this.id - 1;
                this.id = id;
                return id;
            }
        }

        /// <summary>
        /// Start at Sunday and the 24-hour format until the streams deliver values; the current
        /// Value is read synchronously whenever a timed rule view model is built.
        /// </summary>
        private readonly BehaviorSubject<DayOfWeek> beginningOfWeek = new(DayOfWeek.Sunday);
        private readonly BehaviorSubject<TimeFormat> timeOfDayFormat = new(TimeFormat.TwentyFourHoursFormat);

        /// <summary>
        /// Handed to every rule view model at creation; stays null until CacheEditCommand is
        /// called.
        /// </summary>
        private ReactiveCommand<AutotrackingRuleEditorViewModelInput, AutotrackingRuleEditorViewModel> cachedEditCommand;

        /// <summary>
        /// Order matters: the first entry, AtSpecificTime, is the fallback type in
        /// CreateEmptyViewModel.
        /// </summary>
        public ImmutableList<RuleTypeDropdownItem> RulesTypes { get; } = new[]
        {
            new RuleTypeDropdownItem(AutotrackingRuleType.AtSpecificTime, Resources.AutotrackingRuleTypeTimedTitle),
            new RuleTypeDropdownItem(AutotrackingRuleType.AppTitleKeyword, Resources.AutotrackingRuleTypeAppTitleKeywordTitle),
        }.ToImmutableList();

        private long id = 0;

        public AutotrackingRuleViewModelFactory(IInteractorFactory interactorFactory)
        {
            // Null users are filtered out, so the start of the week keeps its last value while no
            // user is present.
            interactorFactory.User.ObserveChanges()
                .Execute()
                .WhereNotNull()
                .Select(u => u.BeginningOfWeek)
                .Subscribe(beginningOfWeek);

            // Every preference change replaces the time format used for later timed rule view
            // models; existing ones keep the value they were built with.
            interactorFactory.Preferences.ObserveChanges()
                .Execute()
                .Select(p => p.TimeOfDayFormat)
                .Subscribe(timeOfDayFormat);
        }

        /// <summary>
        /// With no type given, the type falls back to the first RulesTypes entry, and the new rule
        /// takes the next negative id.
        /// </summary>
        public IAutotrackingRuleViewModel CreateEmptyViewModel(Option<AutotrackingRuleType> type = default)
        {
            var ruleType = type.ValueOr(RulesTypes.First().Type);

            var rule = createRule(ruleType);

            return CreateViewModel(rule);
        }

        /// <summary>
        /// Timed rules start at 8 hours (08:00) on the default week days with null as the last
        /// argument; keyword rules start with an empty keyword in Contains mode. Any other type
        /// throws InvalidOperationException.
        /// </summary>
        private AutotrackingRule createRule(AutotrackingRuleType rule) => rule switch
        {
            AutotrackingRuleType.AtSpecificTime => new AtSpecificTimeRule(nextId, TimeSpan.FromHours(8), WeekDaysCollection.Default, null),
            AutotrackingRuleType.AppTitleKeyword => new AppTitleKeywordRule(nextId, "", AutotrackingKeywordMode.Contains),
            _ => throw new InvalidOperationException("Invalid rule type"),
        };

        /// <summary>
        /// Dispatches on the runtime type, checking AppTitleKeywordRule first and
        /// AtSpecificTimeRule second; any other subclass throws. Timed rules also take the current
        /// week start and time format.
        /// </summary>
        public IAutotrackingRuleViewModel CreateViewModel<T>(T rule)
            where T : AutotrackingRule
            => (rule as AppTitleKeywordRule) is { } appTitleRule
            ? new AppTitleKeywordRuleViewModel(appTitleRule, cachedEditCommand)
            : (rule as AtSpecificTimeRule) is { } atTimeRule
            ? new AtSpecificTimeRuleViewModel(atTimeRule, beginningOfWeek.Value, timeOfDayFormat.Value, cachedEditCommand)
            : throw new InvalidOperationException($"Unrecognized rule {rule.GetType().Name}.");

        /// <summary>
        /// Affects only view models created after this call; existing ones keep the command they
        /// were given.
        /// </summary>
        public void CacheEditCommand(ReactiveCommand<AutotrackingRuleEditorViewModelInput, AutotrackingRuleEditorViewModel> editCommand)
            => this.cachedEditCommand = editCommand;

        /// <summary>
        /// A null input returns null; otherwise the rule's Clone() is wrapped in a new view model,
        /// which picks up the currently cached command and settings.
        /// </summary>
        public IAutotrackingRuleViewModel Clone(IAutotrackingRuleViewModel ruleViewModel)
            => ruleViewModel is null
                ? null
                : CreateViewModel(ruleViewModel.Rule.Clone());
    }
}
