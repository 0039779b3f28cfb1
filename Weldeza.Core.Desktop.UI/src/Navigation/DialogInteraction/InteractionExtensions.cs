/*
 * Helpers that build ViewModelInteraction objects and adapt them for use. Every CreateInteraction
 * overload passes the root view model's Load method, bound to the chosen view model and input
 * types, as the function that builds the target view model from the input; the RoutableViewModel
 * overloads reach the root through their RootViewModel property. The remaining helpers let
 * Unit-input interactions be handled without an argument and wrap an interaction in a
 * ReactiveCommand.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using ReactiveUI;
using Weldeza.Core.Desktop.UI.ViewModels.Base;

namespace Weldeza.Core.Desktop.UI.Navigation.DialogInteraction
{
    public static class InteractionExtensions
    {
        public static ViewModelInteraction<TViewModel, TInput> CreateInteraction<TViewModel, TInput>(this IRootViewModel rootViewModel)
            where TViewModel : ILoadableViewModel<TInput>
            => new (rootViewModel.Load<TViewModel, TInput>);

        public static ViewModelInteraction<TViewModel, TInput> CreateInteraction<TViewModel, TInput>(this RoutableViewModel routableViewModel)
            where TViewModel : ILoadableViewModel<TInput>
            => new (routableViewModel.RootViewModel.Load<TViewModel, TInput>);

        /// <summary>
        /// Same wiring as the overload above, but yields the three-type interaction whose handling
        /// produces a TOutput instead of Unit.
        /// </summary>
        public static ViewModelInteraction<TViewModel, TInput, TOutput> CreateInteraction<TViewModel, TInput, TOutput>(this RoutableViewModel routableViewModel)
            where TViewModel : ILoadableViewModel<TInput>
            => new (routableViewModel.RootViewModel.Load<TViewModel, TInput>);

        public static ViewModelInteraction<TViewModel, TInput> CreateInteraction<TViewModel, TInput, TParentViewModelInput>(this RoutableViewModel<TParentViewModelInput> routableViewModel)
            where TViewModel : ILoadableViewModel<TInput>
            => new (routableViewModel.RootViewModel.Load<TViewModel, TInput>);

        public static ViewModelInteraction<TViewModel, TInput, TOutput> CreateInteraction<TViewModel, TInput, TOutput, TParentViewModelInput>(this RoutableViewModel<TParentViewModelInput> routableViewModel)
            where TViewModel : ILoadableViewModel<TInput>
            => new (routableViewModel.RootViewModel.Load<TViewModel, TInput>);

        /// <summary>
        /// Supplies default(Unit) as the input, so interactions that need no data can be handled
        /// with no argument.
        /// </summary>
        public static IObservable<TOutput> Handle<TViewModel, TOutput>(this ViewModelInteraction<TViewModel, Unit, TOutput> interaction)
            => interaction.Handle(default(Unit));

        /// <summary>
        /// The command parameter goes straight to Handle as the interaction input; when canExecute
        /// is left null, ReactiveCommand treats the command as always executable.
        /// </summary>
        public static ReactiveCommand<TInput, Unit> AsCommand<TViewModel, TInput>(this ViewModelInteraction<TViewModel, TInput> interaction, IObservable<bool> canExecute = null)
            => ReactiveCommand.CreateFromObservable<TInput, Unit>(interaction.Handle, canExecute);

        /// <summary>
        /// Unlike the overload above, the input is not the command parameter: inputSelector runs at
        /// every execution, so the value is read when the command fires rather than when the
        /// command is created.
        /// </summary>
        public static ReactiveCommand<Unit, Unit> AsCommand<TViewModel, TInput>(this ViewModelInteraction<TViewModel, TInput> interaction, Func<TInput> inputSelector, IObservable<bool> canExecute = null)
            => ReactiveCommand.CreateFromObservable<Unit, Unit>(_ => interaction.Handle(inputSelector()), canExecute);
    }
}
