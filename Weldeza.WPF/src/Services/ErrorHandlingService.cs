using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ReactiveUI;
using Weldeza.Core.Desktop.UI.Navigation;
using Weldeza.Core.Desktop.UI.ViewModels.Base;
using Weldeza.Core.Desktop.UI.ViewModels;
using Weldeza.Core.Exceptions;
using Weldeza.Core.Services;
using Weldeza.Networking.Exceptions;

namespace Weldeza.WPF.Services
{
    /// <summary>
    /// Turns errors the app cannot go on after into screens: an expired token leads to the token
    /// reset view, a user without a workspace to the no-access view, and a deprecated client or API
    /// to the update notice of the main view.
    /// </summary>
    public sealed class ErrorHandlingService : IErrorHandlingService
    {
        private readonly Func<RootViewModel> rootViewModel;
        private readonly Subject<Unit> deprecatedErrorReceived = new();

        public IObservable<Unit> DeprecatedErrorReceived => deprecatedErrorReceived.AsObservable();

        public ErrorHandlingService(Func<RootViewModel> rootViewModel)
        {
            this.rootViewModel = rootViewModel;
        }

        public bool TryHandleDeprecationError(Exception error)
        {
            if (error is not (ClientDeprecatedException or ApiDeprecatedException))
                return false;

            deprecatedErrorReceived.OnNext(Unit.Default);
            return true;
        }

        public bool TryHandleUnauthorizedError(Exception error)
        {
            if (error is not UnauthorizedException)
                return false;

            navigateTo<TokenResetViewModel>();
            return true;
        }

        public bool TryHandleNoWorkspaceError(Exception error)
        {
            if (error is not NoWorkspaceException)
                return false;

            navigateTo<NoWorkspaceViewModel>();
            return true;
        }

        /// <summary>
        /// Errors repeat with every sync, so a screen already shown is not opened again.
        /// </summary>
        private void navigateTo<TViewModel>() where TViewModel : class, IRoutableViewModel, ILoadableViewModel
            => RxApp.MainThreadScheduler.Schedule(() =>
            {
                var root = rootViewModel();
                if (root.Router.GetCurrentViewModel() is TViewModel)
                    return;

                root.Navigate<TViewModel>().Subscribe();
            });
    }
}
