/*
 * Base for rule row view models that show a rule and expose the shared edit command. Subclasses
 * supply a title and the condition part of the description. The base appends the action part,
 * built from the rule's description, start mode, project and running-timer setting, each time
 * FormattedDescription is read. Validity is held in a behaviour subject that starts true.
 */
using ReactiveUI;
using ReactiveUI.Validation.Abstractions;
using ReactiveUI.Validation.Contexts;
using ReactiveUI.Validation.Helpers;
using ReactiveUI.Validation.Extensions;
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text;
using Weldeza.Core.Desktop.UI.ControlHelpers;
using Weldeza.Shared;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Autotracking;

namespace Weldeza.Core.Desktop.UI.ViewModels.Autotracking
{
    public abstract class AutotrackingRuleViewModel<T> : ReactiveObject, IAutotrackingRuleViewModel, IRuleContainer, IValidatableViewModel
        where T : AutotrackingRule
    {
        public abstract string Title { get; }
        protected abstract RichTextBlockSpanCollection GenerateUIConditionDescription();

        public T Rule { get; set; }
        public ReactiveCommand<AutotrackingRuleEditorViewModelInput, AutotrackingRuleEditorViewModel> Edit { get; }

        public long Id => Rule.Id;
        public ValidationContext ValidationContext { get; } = new ValidationContext();
        public IObservable<bool> IsViewModelValid { get; protected set; }
        protected BehaviorSubject<bool> IsViewModelValidSubject { get; } = new BehaviorSubject<bool>(true);

        /// <summary>
        /// Setting through the interface casts to T, so assigning a rule of another type throws
        /// InvalidCastException.
        /// </summary>
        AutotrackingRule IRuleContainer.Rule { get => Rule; set => Rule = (T)value; }

        /// <summary>
        /// Built anew on each read, so it follows later changes to Rule and to the current theme.
        /// </summary>
        public Either<RichTextBlockSpanCollection, string> FormattedDescription => generateUIDescription();

        protected AutotrackingRuleViewModel(T rule, ReactiveCommand<AutotrackingRuleEditorViewModelInput, AutotrackingRuleEditorViewModel> edit)
        {
            Rule = rule;
            Edit = edit;

            IsViewModelValid = IsViewModelValidSubject.AsObservable();
        }

        private RichTextBlockSpanCollection generateUIDescription()
        {
            // With only a default branch, every language gets the English text.
            switch (Weldeza.Shared.Resources.Culture.TwoLetterISOLanguageName)
            {
                default:
                    return generateUIDescriptionEnglish();
            }
        }

        private string projectColorAdjustedForTheme()
        {
            var isDark = Themes.CurrentTheme == Themes.Mode.Dark;
            var adjustedColor = Color.ParseAndAdjustToUserTheme(Rule.ProjectColor, isDark);
            return adjustedColor.ToHexString();
        }

        /// <summary>
        /// Example: ProjectName Site, TaskId set with TaskName Docs, and ClientName North give
        /// "Site : Docs • North". With no ProjectId the result is empty even if the names are set,
        /// and null names become empty text.
        /// </summary>
        private string getFullProjectText()
        {
            if (!Rule.ProjectId.HasValue) return "";

            var sb = new StringBuilder();

            sb.Append(Rule.ProjectName ?? "");

            if (Rule.TaskId.HasValue)
                sb.Append($" : {Rule.TaskName ?? ""}");

            if (!string.IsNullOrEmpty(Rule.ClientName))
                sb.Append($" • {Rule.ClientName}");

            return sb.ToString();
        }

        private RichTextBlockSpanCollection generateUIDescriptionEnglish()
        {
            var uiDescription = GenerateUIConditionDescription();

            var descriptionText = !string.IsNullOrWhiteSpace(Rule.Description)
                ? "a description \"" + Rule.Description + "\""
                : "no description";

            var startActionText = Rule.StartWithoutConfirmation
                ? "immediately start"
                : "ask me to start";

            var projectInTheProject = Rule.ProjectId.HasValue
                ? $" in the project [c={projectColorAdjustedForTheme()}]\"{getFullProjectText()}\"[/c]"
                : "";

            var skipWhenRunningText = Rule.SkipWhenTimerIsRunning
                ? " This rule [b]will not[/b] trigger if the timer is running."
                : "";

            // The leading comma continues the sentence after the subclass's condition spans.
            // Example: ask to start, description standup, no project and skip when running give ",
            // [b]ask me to start[/b] a new Time Entry with a description "standup". This rule
            // [b]will not[/b] trigger if the timer is running."
            var text = $", [b]{startActionText}[/b] a new Time Entry with {descriptionText}{projectInTheProject}.{skipWhenRunningText}";

            return uiDescription.AddRange(RichTextBlockSpanCollection.From(text));
        }
    }
}
