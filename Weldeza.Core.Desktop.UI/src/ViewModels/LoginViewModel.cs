/*
 * Runs the sign-in screen. Every button opens the accounts web page through the base class's
 * OpenAccounts, and they differ only in the URI builder they pass: plain sign-in with password
 * reset and email, sign-up, or a named provider for SSO, Google and Apple. Before each opening the
 * accountsClicked subject fires, and its one subscriber clears the error message. The window is
 * brought forward when IsLoggingIn turns true, and the theme comes from stored preferences.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ReactiveUI;
using Weldeza.Core.Desktop.UI.ViewModels.Base;
using Weldeza.Shared.Analytics;
using Weldeza.Core.Analytics.Events;
using Weldeza.Core.Interactors;
using Weldeza.Core.Login;
using Weldeza.Core.Desktop.UI.Services;
using Weldeza.Core.Exceptions;
using Weldeza.Core.Services;
using Weldeza.Shared;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Models.Settings;
using Weldeza.Networking.ApiClients;

namespace Weldeza.Core.Desktop.UI.ViewModels
{
    public class LoginViewModel : AuthenticationHandlerViewModelBase, IActivatableViewModel
    {
        private readonly Subject<Unit> bringAppToForeground = new Subject<Unit>();
        /// <summary>
        /// Fires before each accounts page opens; the single subscription in the constructor turns
        /// it into clearing the error message.
        /// </summary>
        private readonly Subject<Unit> accountsClicked = new Subject<Unit>();

        /// <summary>
        /// Used by the URI builders that are passed to OpenAccounts.
        /// </summary>
        private readonly IAccountsApi accountsApi;

        public ViewModelActivator Activator { get; }

        public ReactiveCommand<Unit, Unit> SignUp { get; }
        public ReactiveCommand<Unit, Unit> Login { get; }
        public ReactiveCommand<Unit, Unit> SsoLogin { get; }
        public ReactiveCommand<Unit, Unit> GoogleLogin { get; }
        public ReactiveCommand<Unit, Unit> AppleLogin { get; }
        public IObservable<Unit> BringAppToForeground { get; }
        public IObservable<UiMode> Theme { get; }

        public LoginViewModel(
            IRootViewModel rootViewModel,
            IOnboardingNavigation onboardingNavigation,
            IUserAccessManager userAccessManager,
            IAccountsApi accountsApi,
            IInteractorFactory interactorFactory,
            IAnalyticsService analyticsService,
            ISchedulerProvider schedulerProvider,
            string installationId)
            : base(rootViewModel, onboardingNavigation, accountsApi, analyticsService, schedulerProvider,
                userAccessManager.Login, installationId, "login")
        {
            this.accountsApi = accountsApi;

            Activator = new ViewModelActivator();

            Login = ReactiveCommand.Create(login);
            // Sign-up uses the same login URI with signUp set, rather than a separate endpoint.
            SignUp = ReactiveCommand.Create(() => openAccounts((state, codeChallenge, redirectUri)
                => accountsApi.GetLoginUri(state, codeChallenge, redirectUri, signUp: true)));
            // Each provider name goes into the URI as given, through loginWith.
            SsoLogin = ReactiveCommand.Create(() => openAccounts(loginWith("sso")));
            GoogleLogin = ReactiveCommand.Create(() => openAccounts(loginWith("google")));
            AppleLogin = ReactiveCommand.Create(() => openAccounts(loginWith("apple")));

            // The browser hands the sign-in back through a deep link; the window comes to the
            // front once the exchange starts.
            BringAppToForeground = IsLoggingIn
                .Where(isLoggingIn => isLoggingIn)
                .SelectUnit()
                .Merge(bringAppToForeground);

            // The theme chosen before signing out stays; without stored preferences the default
            // theme is used.
            Theme = Observable.FromAsync(() => interactorFactory.Preferences.Get().Execute())
                .Select(preferences => preferences?.Theme ?? UiMode.Default)
                .Catch(Observable.Return(UiMode.Default))
                .ObserveOn(schedulerProvider.MainScheduler);

            // Not disposed, so it lasts as long as the view model, outside the activation cycle.
            accountsClicked.Subscribe(clearErrorMessage);

            // Tracked each time the view activates, not once per construction.
            this.WhenActivated((CompositeDisposable _) =>
                analyticsService.Track(new ScreenVisitedEvent(AppScreen.Login)));
        }

        /// <summary>
        /// Clears the error first by firing accountsClicked, then hands the URI builder to the base
        /// class.
        /// </summary>
        private void openAccounts(Func<string, string, Uri, Uri> getUri)
        {
            accountsClicked.OnNext(Unit.Default);
            OpenAccounts(getUri);
        }

        /// <summary>
        /// Returns a builder that fills only the provider option; the caller supplies the state,
        /// the code challenge and the redirect URI.
        /// </summary>
        private Func<string, string, Uri, Uri> loginWith(string provider)
            => (state, codeChallenge, redirectUri) => accountsApi.GetLoginUri(state, codeChallenge, redirectUri, provider: provider);

        /// <summary>
        /// The sign-in page is requested with the resetPassword and email options on, so the
        /// account page offers both. OpenAccounts supplies the state, the code challenge and the
        /// redirect URI.
        /// </summary>
        private void login()
        {
            // Fires the same clear signal as openAccounts, since this path calls OpenAccounts
            // directly with its own builder.
            accountsClicked.OnNext(Unit.Default);
            OpenAccounts((state, codeChallenge, redirectUri)
                => accountsApi.GetLoginUri(state, codeChallenge, redirectUri, resetPassword: true, email: true));
        }

        /// <summary>
        /// An empty string, not null, is used to clear the error message.
        /// </summary>
        private void clearErrorMessage(Unit unit) => ErrorMessage = "";
    }
}
