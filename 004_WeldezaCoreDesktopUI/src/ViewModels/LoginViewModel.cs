using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ReactiveUI;
using Weldeza.Core.Desktop.UI.Services;
using Weldeza.Core.Exceptions;
using Weldeza.Core.Selection;
using Weldeza.Core.Services;
using Weldeza.Core.UI.Helper;
using Weldeza.Shared;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Models.Settings;
using Weldeza.Networking.ApiClients;
using Weldeza.Networking.ApiClients.Endpoints.Base;

namespace Weldeza.Core.Desktop.UI.ViewModels
{
    public class LoginViewModel : AuthenticationHandlerViewModelBase, IActivatableViewModel
    {
        private readonly Subject<Unit> bringAppToForeground = new Subject<Unit>();
        private readonly Subject<Unit> accountsClicked = new Subject<Unit>();

        private readonly IAccountsApi accountsApi;

        public ViewModelActivator Activator { get; }

        public ReactiveCommand<Unit, Unit> SignUp { get; }
        public ReactiveCommand<Unit, Unit> Login { get; }
        public ReactiveCommand<Unit, Unit> SsoLogin { get; }
        public ReactiveCommand<Unit, Unit> GoogleLogin { get; }
        public ReactiveCommand<Unit, Unit> AppleLogin { get; }
        public IObservable<Unit> BringAppToForeground { get; }
        public IObservable<UiMode> Theme { get; }

        /// <summary>
        /// The sign-in page is requested with the resetPassword and email options on, so the
        /// account page offers both. OpenAccounts supplies the state, the code challenge and the
        /// redirect URI.
        /// </summary>
        private void login()
        {
            OpenAccounts((state, codeChallenge, redirectUri)
                => accountsApi.GetLoginUri(state, codeChallenge, redirectUri, resetPassword: true, email: true));
        }

        /// <summary>
        /// An empty string, not null, is used to clear the error message.
        /// </summary>
        private void clearErrorMessage(Unit unit) => ErrorMessage = "";
    }
}
