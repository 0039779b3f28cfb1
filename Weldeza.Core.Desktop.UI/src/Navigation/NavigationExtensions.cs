using System;
using System.Reactive;
using ReactiveUI;
using System.Reactive.Linq;
using Weldeza.Core.Desktop.UI.ViewModels;
using Weldeza.Core.Desktop.UI.ViewModels.Base;
using Weldeza.Shared.Extensions;

namespace Weldeza.Core.Desktop.UI.Navigation
{
    public static class NavigationExtensions
    {
        /// <summary>
        /// Uses NavigateAndReset, so the navigation stack is cleared and the target becomes its
        /// only entry. Callers use it as an action, awaited or not, so the navigation starts here
        /// and the returned observable replays its end.
        /// </summary>
        public static IObservable<Unit> Navigate<TViewModel>(this IScreen hostScreen, TViewModel targetViewModel)
            where TViewModel : IRoutableViewModel
        {
            var navigation = hostScreen.Router.NavigateAndReset.Execute(targetViewModel).SelectUnit().Replay();
            navigation.Connect();
            return navigation;
        }

        /// <summary>
        /// Loads the view model through the root and then navigates to it with a reset.
        /// </summary>
        public static IObservable<Unit> Navigate<TViewModel>(this IRootViewModel rootViewModel)
            where TViewModel : IRoutableViewModel, ILoadableViewModel
        {
            var viewModel = rootViewModel.Load<TViewModel>();
            return rootViewModel.Navigate(viewModel);
        }

        /// <summary>
        /// The command only loads the view model and does not navigate, so the caller decides what
        /// to do with the result.
        /// </summary>
        public static ReactiveCommand<TInput, TViewModel> CreateLoadCommand<TInput, TViewModel>(
            this IRootViewModel rootViewModel)
            where TViewModel : ILoadableViewModel<TInput>
        {
            return ReactiveCommand.Create<TInput, TViewModel>(input => rootViewModel.Load<TViewModel, TInput>(input));
        }

        /// <summary>
        /// Like the parameterless overload, but passes the input to the view model while loading
        /// it.
        /// </summary>
        public static IObservable<Unit> Navigate<TViewModel, TInput>(this IRootViewModel rootViewModel, TInput input)
            where TViewModel : IRoutableViewModel, ILoadableViewModel<TInput>
        {
            var viewModel = rootViewModel.Load<TViewModel, TInput>(input);
            return rootViewModel.Navigate(viewModel);
        }
    }
}
