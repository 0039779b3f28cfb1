/*
 * Base classes for view models that take part in ReactiveUI routing. They hold the path segment,
 * the root view model that acts as the host screen, and the input the view model was loaded with.
 */
using System.Reactive;
using ReactiveUI;
using Weldeza.Shared;

namespace Weldeza.Core.Desktop.UI.ViewModels.Base
{
    public abstract class RoutableViewModel<TInput> : ReactiveObject, IRoutableViewModel, ILoadableViewModel<TInput>
    {
        public string UrlPathSegment { get; }

        public IScreen HostScreen => RootViewModel;

        public IRootViewModel RootViewModel { get; }

        public TInput Input { get; }

        /// <summary>
        /// All three arguments are checked for null before any is stored.
        /// </summary>
        protected RoutableViewModel(IRootViewModel rootViewModel, string urlPathSegment, TInput input)
        {
            Ensure.Argument.IsNotNull(rootViewModel, nameof(rootViewModel));
            Ensure.Argument.IsNotNull(urlPathSegment, nameof(urlPathSegment));
            Ensure.Argument.IsNotNull(input, nameof(input));

            RootViewModel = rootViewModel;
            UrlPathSegment = urlPathSegment;
            Input = input;
        }
    }

    /// <summary>
    /// Used by view models without input: passing Unit.Default gives a non-null input, so the base
    /// null check passes.
    /// </summary>
    public abstract class RoutableViewModel : RoutableViewModel<Unit>, ILoadableViewModel
    {
        protected RoutableViewModel(IRootViewModel rootViewModel, string urlPathSegment)
            : base(rootViewModel, urlPathSegment, Unit.Default)
        {
        }
    }
}
