/*
 * Pairs an autotracking rule with what the editor wants done with it, Save or Remove, as an
 * immutable record with value equality; the factories and flags only build and test that action.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using ReactiveUI.Validation.Abstractions;
using ReactiveUI.Validation.Contexts;
using ReactiveUI.Validation.Helpers;
using ReactiveUI.Validation.Extensions;
using Weldeza.Core.Desktop.UI.ControlHelpers;
using Weldeza.Core.Desktop.UI.ViewModels.Base;
using Weldeza.Core.Desktop.UI.ViewModels.DropDowns;
using Weldeza.Core.Interactors;
using Weldeza.Shared;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Autotracking;
using Weldeza.Shared.Models.DropDowns;
using Weldeza.Shared.Models.DTO;

namespace Weldeza.Core.Desktop.UI.ViewModels.Autotracking
{
    public record AutotrackingRuleEditorOutput(AutotrackingRule Rule, AutotrackingRuleEditorAction Action)
    {
        /// <summary>
        /// Save and Remove differ only in the action stored with the same rule.
        /// </summary>
        public static AutotrackingRuleEditorOutput Save(AutotrackingRule rule)
            => new AutotrackingRuleEditorOutput(rule, AutotrackingRuleEditorAction.Save);

        public static AutotrackingRuleEditorOutput Remove(AutotrackingRule rule)
            => new AutotrackingRuleEditorOutput(rule, AutotrackingRuleEditorAction.Remove);

        /// <summary>
        /// The button view model filters editor output on Action equal to Save, so Remove outputs
        /// are dropped there.
        /// </summary>
        public bool IsSave => Action == AutotrackingRuleEditorAction.Save;
        public bool IsRemove => Action == AutotrackingRuleEditorAction.Remove;
    }
}
