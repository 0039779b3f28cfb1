using System;

namespace Weldeza.Core.Desktop.UI.Navigation.DialogInteraction
{
    /// <summary>
    /// This view model yields an observable output, when this observable
    /// produces a new value this generally means the view model has
    /// finished with its job
    /// </summary>
    public interface IObservableOutputViewModel<TOutput>
    {
        /// <summary>
        /// A new value here signals the dialog is done. Subscribers should expect no values until
        /// then.
        /// </summary>
        IObservable<TOutput> Output { get; }
    }
}
