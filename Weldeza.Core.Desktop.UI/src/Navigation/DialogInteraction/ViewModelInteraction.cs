/*
 * Extends ReactiveUI's Interaction with a factory that builds a view model from the interaction
 * input. A handler passes the input to GetViewModel to get the model it should display. The two
 * shorter generic forms fix the output, or both input and output, to Unit.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using ReactiveUI;

namespace Weldeza.Core.Desktop.UI.Navigation.DialogInteraction
{
    public class ViewModelInteraction<TViewModel, TInput, TOutput> : Interaction<TInput, TOutput>
    {
        /// <summary>
        /// Set once in the constructor and run again on every GetViewModel call.
        /// </summary>
        readonly Func<TInput, TViewModel> getViewModel;
        
        public ViewModelInteraction(Func<TInput, TViewModel> getViewModel)
            : base()
            => this.getViewModel = getViewModel;

        /// <summary>
        /// Whether each call returns a new instance depends on the factory.
        /// </summary>
        public TViewModel GetViewModel(TInput input)
            => getViewModel.Invoke(input);
    }
    
    public class ViewModelInteraction<TViewModel, TInput> : ViewModelInteraction<TViewModel, TInput, Unit>
    {
        public ViewModelInteraction(Func<TInput, TViewModel> getViewModel)
            : base(getViewModel)
        { }
    }

    public class ViewModelInteraction<TViewModel> : ViewModelInteraction<TViewModel, Unit, Unit>
    {
        /// <summary>
        /// A parameterless factory is wrapped so that it ignores the Unit input.
        /// </summary>
        public ViewModelInteraction(Func<TViewModel> getViewModel)
            : base(_ => getViewModel())
        { }
    }
}
