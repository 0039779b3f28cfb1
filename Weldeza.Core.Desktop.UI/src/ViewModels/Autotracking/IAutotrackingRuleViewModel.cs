/*
 * Extends IRuleContainer with an id, a formatted description, an edit command and an observable
 * validity flag.
 */
using System;
using ReactiveUI;
using Weldeza.Core.Desktop.UI.ControlHelpers;
using Weldeza.Shared;

namespace Weldeza.Core.Desktop.UI.ViewModels.Autotracking
{
    public interface IAutotrackingRuleViewModel : IRuleContainer
    {
        long Id { get; }

        Either<RichTextBlockSpanCollection, string> FormattedDescription { get; }

        /// <summary>
        /// Takes editor input and produces an AutotrackingRuleEditorViewModel.
        /// </summary>
        ReactiveCommand<AutotrackingRuleEditorViewModelInput, AutotrackingRuleEditorViewModel> Edit { get; }

        IObservable<bool> IsViewModelValid { get; }
    }
}
