/*
 * Builds autotracking rule view models from rules, as empty ones, or as clones. It also keeps an
 * edit command passed in through CacheEditCommand and lists the rule types a dropdown can offer.
 */
using System.Collections.Immutable;
using ReactiveUI;
using Weldeza.Core.Desktop.UI.ViewModels;
using Weldeza.Core.Desktop.UI.ViewModels.Autotracking;
using Weldeza.Shared;
using Weldeza.Shared.Models.Autotracking;

namespace Weldeza.Core.Desktop.UI.Services.Autotracking
{
    public interface IAutotrackingRuleViewModelFactory
    {
        /// <summary>
        /// Generic so any AutotrackingRule subtype can be passed without casting first.
        /// </summary>
        IAutotrackingRuleViewModel CreateViewModel<T>(T rule)
            where T : AutotrackingRule;

        /// <summary>
        /// The rule type is optional; default means none is given.
        /// </summary>
        IAutotrackingRuleViewModel CreateEmptyViewModel(Option<AutotrackingRuleType> type = default);

        IAutotrackingRuleViewModel Clone(IAutotrackingRuleViewModel ruleViewModel);

        void CacheEditCommand(ReactiveCommand<AutotrackingRuleEditorViewModelInput, AutotrackingRuleEditorViewModel> editCommand);

        ImmutableList<RuleTypeDropdownItem> RulesTypes { get; }
    }
}
