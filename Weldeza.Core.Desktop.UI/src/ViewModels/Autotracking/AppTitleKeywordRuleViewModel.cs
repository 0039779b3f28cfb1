/*
 * Wraps an app-title keyword autotracking rule for editing. The constructor binds a validated
 * Keyword property and a reactive KeywordMode straight onto the underlying rule, so edits write
 * through to it at once. Keyword validity is pushed into the base class's IsViewModelValidSubject.
 * A one-line rich-text description of the rule's condition is built from the rule's current
 * values.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Weldeza.Core.Desktop.UI.ControlHelpers;
using Weldeza.Shared;
using Weldeza.Shared.Models.Autotracking;
using Weldeza.Shared.Extensions;
using System.Reactive.Linq;

namespace Weldeza.Core.Desktop.UI.ViewModels.Autotracking
{
    public class AppTitleKeywordRuleViewModel : AutotrackingRuleViewModel<AppTitleKeywordRule>
    {
        [SuppressMessage("Performance", "CA1812:Avoid uninstantiated internal classes", Justification = "<Pending>")]
        public record KeywordModeViewModel(AutotrackingKeywordMode KeywordMode)
        {
            /// <summary>
            /// AllWords maps to the AllWords resource, and every other mode falls back to the
            /// ContainsPhase resource.
            /// </summary>
            public string Text => KeywordMode switch
            {
                AutotrackingKeywordMode.AllWords => Resources.AllWords,
                _ => Resources.ContainsPhase,
            };
        }

        public override string Title => Resources.AutotrackingRuleTypeAppTitleKeywordTitle;
        public PropertyWithValidation<string, AppTitleKeywordRuleViewModel> Keyword { get; }

        [Reactive]
        public AutotrackingKeywordMode KeywordMode { get; set; }

        public KeywordModeViewModel[] AvailableKeywordModeViewModels { get; }

        public AppTitleKeywordRuleViewModel(AppTitleKeywordRule rule, ReactiveCommand<AutotrackingRuleEditorViewModelInput, AutotrackingRuleEditorViewModel> edit)
            : base(rule, edit)
        {
            Keyword = new PropertyWithValidation<string, AppTitleKeywordRuleViewModel>(
                rule.Keyword,
                keyword => rule.Keyword = keyword,
                keyword => !string.IsNullOrWhiteSpace(keyword),
                _ => Resources.AutotrackingRuleTimedValidationKeyword,
                this
            );

            // Each validation change is reduced to its IsValid flag and forwarded, so the whole
            // view model's validity tracks the keyword alone.
            Keyword.Validation.ValidationChanged
                .Select(v => v.IsValid)
                .Subscribe(IsViewModelValidSubject);

            KeywordMode = rule.KeywordMode;

            // Offers one option per enum value, in the enum's declared order.
            AvailableKeywordModeViewModels = Enum.GetValues<AutotrackingKeywordMode>()
                .Select(mode => new KeywordModeViewModel(mode))
                .ToArray();

            // WhenAnyValue emits the current value on subscription, so this first rewrites the
            // rule with the mode just set above. After that, every selection change is copied to
            // the rule.
            this.WhenAnyValue(vm => vm.KeywordMode)
                .Subscribe(mode => rule.KeywordMode = mode);
        }

        protected override RichTextBlockSpanCollection GenerateUIConditionDescription()
        {
            var englishLanguageCode = Resources.Culture.TwoLetterISOLanguageName;
            // The discard arm matches every language code, so all cultures get the English text.
            return englishLanguageCode switch
            {
                _ => generateUIConditionDescriptionEnglish()
            };
        }

        private RichTextBlockSpanCollection generateUIConditionDescriptionEnglish()
        {
            // Contains yields "the keyword", and any other mode yields "all the words".
            var keywordModeText = Rule.KeywordMode == AutotrackingKeywordMode.Contains
                ? "the keyword"
                : "all the words";

            var text = $"[b]When[/b] an app with a title containing {keywordModeText} [b]\"{Rule.Keyword}\"[/b] comes into the foreground";
            return RichTextBlockSpanCollection.From(text);
        }
    }
}
