/*
 * Shows the screen for a user whose session has to be renewed. It offers two ways out: log out, or
 * log in again through the accounts flow. Each time the screen is activated, it shows an
 * instruction built from the current user's email and records a screen visit. LogIn first pushes
 * through logInClicked, which clears the base class's ErrorMessage, and then hands OpenAccounts a
 * factory that builds the login URI. LogOut waits for the logout interactor and only then
 * navigates to LoginViewModel.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Weldeza.Core.Analytics;
using Weldeza.Shared.Analytics;
using Weldeza.Core.Desktop.UI.Navigation;
using Weldeza.Core.Desktop.UI.ViewModels.Base;
using Weldeza.Core.Analytics.Events;
using Weldeza.Core.Interactors;
using Weldeza.Core.Login;
using Weldeza.Networking.ApiClients;
using Weldeza.Shared;

namespace Weldeza.Core.Desktop.UI.ViewModels
{
    public class TokenResetViewModel : AuthenticationHandlerViewModelBase, IActivatableViewModel
    {
        /// <summary>
        /// Emits once at the start of every LogIn run. The constructor subscribes to it so that an
        /// error from an earlier attempt is cleared before a new one begins.
        /// </summary>
        private readonly Subject<Unit> logInClicked = new Subject<Unit>();

        private readonly IRootViewModel rootViewModel;
        private readonly IInteractorFactory interactorFactory;
        private readonly IAccountsApi accountsApi;
        
        [ObservableAsProperty] public string InstructionText { get; }
        
        public ViewModelActivator Activator { get; } = new ViewModelActivator();
        public ReactiveCommand<Unit, Unit> LogOut { get; }
        public ReactiveCommand<Unit, Unit> LogIn { get; }

        public TokenResetViewModel(
            IRootViewModel rootViewModel,
            IOnboardingNavigation onboardingNavigation,
            IInteractorFactory interactorFactory,
            IUserAccessManager userAccessManager,
            IAccountsApi accountsApi,
            IAnalyticsService analyticsService,
            ISchedulerProvider schedulerProvider,
            string installationId)
            : base(rootViewModel, onboardingNavigation, accountsApi, analyticsService, schedulerProvider,
                userAccessManager.Login, installationId, "token-reset")
        {
            this.rootViewModel = rootViewModel;
            this.interactorFactory = interactorFactory;
            this.accountsApi = accountsApi;

            LogOut = ReactiveCommand.CreateFromTask(logOut);
            LogIn = ReactiveCommand.Create(logIn);

            // Subscribed once for the life of the view model, not per activation, so it also works
            // while the view is deactivated.
            logInClicked.Subscribe(onLogInClicked);

            // The disposables are released on deactivation. The InstructionText binding is
            // therefore torn down and rebuilt on each activation, and a screen visit is tracked
            // every time.
            this.WhenActivated(disposables =>
            {
                onActivated(disposables);
                analyticsService.Track(new ScreenVisitedEvent(AppScreen.TokenReset));
            });
        }

        private void onActivated(CompositeDisposable disposables)
        {
            // Every user change reformats the instruction with the latest email. ToPropertyEx
            // feeds the InstructionText property generated from the attribute.
            interactorFactory.User.ObserveChanges().Execute()
                .Select(user => string.Format(Resources.TokenResetInstruction, user.Email))
                .ToPropertyEx(this, vm => vm.InstructionText)
                .DisposeWith(disposables);
        }

        private async Task logOut()
        {
            // Navigation waits for logout to finish. If logout throws, the login screen is not
            // shown and the exception surfaces through the command.
            await interactorFactory.User.Logout(LogoutSource.TokenReset, false).Execute();
            rootViewModel.Navigate<LoginViewModel>();
        }
        
        private void logIn()
        {
            // Runs before OpenAccounts, so the error message is already empty when the login flow
            // opens.
            logInClicked.OnNext(Unit.Default);
            OpenAccounts((state, codeChallenge, redirectUri) =>
                accountsApi.GetLoginUri(state, codeChallenge, redirectUri, manual: false));
        }

        private void onLogInClicked(Unit _) => ErrorMessage = "";
    }
}
