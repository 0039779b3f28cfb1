/*
 * Information dialog explaining that short time entries cannot be split. It offers only an OK
 * primary button.
 */
using System.Reactive;
using Weldeza.Shared;

namespace Weldeza.Core.Desktop.UI.Navigation.DialogInteraction
{
    public class SplitTimeEntryRestrictionDialogInteraction()
        : ViewModelInteraction<SimpleDialogViewModel, Unit, bool?>(_ =>
            new (Resources.SplitRestriction,
                Resources.TimeEntriesShorterThanTenMinutesCannotBeSplit,
                Resources.Ok,
                null,
                null));
}
