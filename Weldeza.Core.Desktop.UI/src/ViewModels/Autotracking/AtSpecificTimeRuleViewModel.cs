/*
 * Wraps an at-specific-time autotracking rule for editing: time of day, weekdays, and an optional
 * duration. Raw user text for the time and the duration arrives through relays and is reformatted
 * when it parses. It then goes through validated properties whose setters write parsed values back
 * to the rule. The IsRunning toggle clears the rule's duration or restores it, using a remembered
 * value. Overall validity combines time, duration, weekday and running state into
 * IsViewModelValidSubject.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Weldeza.Core.Conversions;
using Weldeza.Core.Desktop.UI.ControlHelpers;
using Weldeza.Shared;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Autotracking;
using Weldeza.Shared.Extensions.Reactive;
using System.Reactive.Linq;

namespace Weldeza.Core.Desktop.UI.ViewModels.Autotracking
{
    public partial class AtSpecificTimeRuleViewModel : AutotrackingRuleViewModel<AtSpecificTimeRule>
    {
        private readonly AtSpecificTimeRule rule;
        private readonly TimeFormat timeFormat;
        /// <summary>
        /// Remembers the last duration while the rule is running without one, so turning IsRunning
        /// off can restore it.
        /// </summary>
        private TimeSpan? durationBeforeRunning;
        
        public Relay<string> TimeOfDayUserInput { get; } = new();
        public Relay<WeekDaysCollection> WeekDays { get; } = new();
        public Relay<string> DurationUserInput { get; } = new();
        public DayOfWeek BeginningOfWeek { get; }
        public PropertyWithValidation<string, AtSpecificTimeRuleViewModel> TimeOfDay { get; }

        [Reactive]
        public bool IsRunning { get; set; }

        public PropertyWithValidation<string, AtSpecificTimeRuleViewModel> Duration { get; }

        public AtSpecificTimeRuleViewModel(AtSpecificTimeRule rule, DayOfWeek beginningOfWeek, TimeFormat timeFormat, ReactiveCommand<AutotrackingRuleEditorViewModelInput, AutotrackingRuleEditorViewModel> edit)
            : base(rule, edit)
        {
            this.rule = rule;
            this.timeFormat = timeFormat;
            BeginningOfWeek = beginningOfWeek;

            TimeOfDay = new PropertyWithValidation<string, AtSpecificTimeRuleViewModel>(
                rule.TimeOfDay.ToFormattedTimeOfDay(timeFormat),
                updateTimeOfDay,
                isTimeOfDayValid,
                _ => Resources.InvalidAutotrackingTimeOfDay,
                this
            );
            // Parsable input is replaced by its canonical formatted form. Unparsable text passes
            // through unchanged, so validation can flag it.
            TimeOfDayUserInput
                .Select(formatTimeOfDay)
                .Subscribe(TimeOfDay.Set);

            WeekDays.Subscribe(weekDays => rule.WeekDays = weekDays);

            var isRunning = this.WhenAnyValue(vm => vm.IsRunning);
            // A rule without a duration starts in running mode.
            IsRunning = !rule.Duration.HasValue;
            isRunning
                .Subscribe(running =>
                {
                    // Example: the duration is 30 minutes and the user switches running on.
                    // durationBeforeRunning becomes 30 minutes and the rule's duration becomes
                    // null. Switching running off again restores 30 minutes, because the rule's
                    // duration is then null.
                    if (running)
                    {
                        durationBeforeRunning = rule.Duration ?? durationBeforeRunning;
                        rule.Duration = null;
                    }
                    else
                    {
                        rule.Duration ??= durationBeforeRunning;
                    }
                });

            // Reads the duration after the running subscription has run. A running rule therefore
            // shows an empty duration field.
            var durationString = rule.Duration?.ToFormattedString() ?? "";
            Duration = new PropertyWithValidation<string, AtSpecificTimeRuleViewModel>(
                durationString,
                updateDuration,
                isDurationValid,
                _ => Resources.InvalidAutotrackingDuration,
                this
            );

            var timeOfDayIsValid = TimeOfDay.Validation.ValidationChanged
                .Select(v => v.IsValid);
            var durationIsValid = Duration.Validation.ValidationChanged
                .Select(v => v.IsValid);
            var isDaysOfWeekValid = WeekDays
                .Select(weekDays => weekDays.DaysSelected != 0);

            // CombineLatest emits only after each of the four sources has produced a value. The
            // sources are passed to isRuleValid by position, so their order must match its
            // parameters.
            Observable.CombineLatest(
                timeOfDayIsValid,
                durationIsValid,
                isDaysOfWeekValid, 
                isRunning,
                isRuleValid)
                .Subscribe(IsViewModelValidSubject);

            DurationUserInput
                .Select(formatDuration)
                .Subscribe(Duration.Set);
        }

        /// <summary>
        /// Duration is ignored while running. For example, a valid time with at least one weekday
        /// is valid even with empty duration text.
        /// </summary>
        private bool isRuleValid(bool isTimeOfDayValid, bool isDurationValid, bool isDaysOfWeekValid, bool isRunning)
            => (isTimeOfDayValid && (isRunning || isDurationValid)) && isDaysOfWeekValid;

        public override string Title => Resources.AutotrackingRuleTypeAtSpecificTimeTitle;

        protected override RichTextBlockSpanCollection GenerateUIConditionDescription()
        {
            var englishLanguageCode = Resources.Culture.TwoLetterISOLanguageName;
            return englishLanguageCode switch
            {
                _ => generateUIConditionDescriptionEnglish()
            };
        }

        /// <summary>
        /// Text that does not parse leaves the previous time of day on the rule.
        /// </summary>
        private void updateTimeOfDay(string time)
            => rule.TimeOfDay = TimeOfDayPeriod.ConvertStringToTimeSpan(time) ?? rule.TimeOfDay;

        private bool isTimeOfDayValid(string time)
            => TimeOfDayPeriod.TryConvertStringToTimeSpan(time, out _);

        private string formatTimeOfDay(string text)
            => TimeOfDayPeriod.ConvertStringToTimeSpan(text)?.ToFormattedTimeOfDay(timeFormat) ?? text;

        /// <summary>
        /// Text that does not parse leaves the previous duration on the rule.
        /// </summary>
        private void updateDuration(string duration)
            => rule.Duration = duration.TryConvertToTimeSpan() ?? rule.Duration;

        /// <summary>
        /// A duration is valid when it parses and lasts longer than zero.
        /// </summary>
        private bool isDurationValid(string duration)
            => duration.TryConvertToTimeSpan() is { } timeSpan && timeSpan > TimeSpan.Zero;

        private string formatDuration(string duration)
            => duration.TryConvertToTimeSpan()?.ToFormattedString() ?? duration;

        private RichTextBlockSpanCollection generateUIConditionDescriptionEnglish()
        {
            var weekDays = Rule.WeekDays.AsStateMap().GetText(BeginningOfWeek);
            // Upper-cases only the first character of the weekday text and keeps the rest as
            // produced.
            var weekDaysFormatted = $"{Char.ToUpper(weekDays[0])}{weekDays[1..]}";
            string timeFormatted = Rule.TimeOfDay.ToFormattedTimeOfDay(timeFormat);

            var text = $"[b]{weekDaysFormatted}[/b] at [b]{timeFormatted}[/b]";

            // The duration suffix appears only when the rule has a duration, that is, when it is
            // not running.
            if (Rule.Duration is TimeSpan duration)
                text += $" (lasting {duration.ToFormattedString()})";

            return RichTextBlockSpanCollection.From(text);
        }
    }
}
