/*
 * Confirmation before removing an autotracking rule. It has no title, shows the resource as its
 * body text, offers Remove as the primary button and uses Cancel as the close button.
 */
using System.Reactive;
using Weldeza.Shared;

namespace Weldeza.Core.Desktop.UI.Navigation.DialogInteraction;

public class RemoveAutotrackingRuleDialogInteraction()
    : ViewModelInteraction<SimpleDialogViewModel, Unit, bool?>(_ => 
        new (null,
            Resources.RemoveAutotrackingRuleTitle,
            Resources.Remove,
            Resources.Cancel,
            null));
