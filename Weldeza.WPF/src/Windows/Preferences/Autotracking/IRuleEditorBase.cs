/*
 * Activatable ReactiveUI view that signals each time its formatted text updates.
 */
using System;
using System.Reactive;
using ReactiveUI;

namespace Weldeza.WPF.Windows.Preferences.Autotracking
{
    public interface IRuleEditorBase : IViewFor, IActivatableView
    {
        IObservable<Unit> FormattedTextUpdated { get; }
    }
}
