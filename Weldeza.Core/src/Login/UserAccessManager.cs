using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Weldeza.Core.Analytics.Events;
using Weldeza.Core.Services;
using Weldeza.Networking;
using Weldeza.Networking.Models;
using Weldeza.Networking.Network;
using Weldeza.Shared;
using Weldeza.Shared.Analytics;
using Weldeza.Shared.Logging;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.DTO;
using Weldeza.Shared.Models.Networking;
using Weldeza.Storage;
using Weldeza.Storage.Queries;

namespace Weldeza.Core.Login
{
    /// <summary>
    /// Keeps the access and refresh tokens, protected, in the app data, and builds the API that
    /// sends the current access token with every request. A refresh replaces the saved tokens, so
    /// the API built at sign-in goes on working with the new ones.
    /// </summary>
    public sealed class UserAccessManager : IUserAccessManager
    {
        private readonly Lazy<IApiFactory> apiFactory;
        private readonly Lazy<ITimeService> timeService;
        private readonly Lazy<IUnauthenticatedWeldezaApiProvider> unauthenticatedApiProvider;
        private readonly IAnalyticsService analyticsService;
        private readonly IDatabaseQueryFactory databaseQueryFactory;
        private readonly IAppDataSource appDataSource;
        private readonly IDataProtectionService dataProtectionService;
        private readonly ILog log;

        private readonly Subject<LoggedInUser> userLoggedIn = new Subject<LoggedInUser>();
        private readonly Subject<Unit> userLoggedOut = new Subject<Unit>();
        /// <summary>
        /// Null means signed out. Only announceLogin sets it.
        /// </summary>
        private LoggedInUser loggedInUser;

        public IObservable<LoggedInUser> UserLoggedIn => userLoggedIn.AsObservable();

        public IObservable<Unit> UserLoggedOut => userLoggedOut.AsObservable();

        public UserAccessManager(
            Lazy<IApiFactory> apiFactory,
            Lazy<ITimeService> timeService,
            Lazy<IUnauthenticatedWeldezaApiProvider> unauthenticatedApiProvider,
            IAnalyticsService analyticsService,
            IDatabaseQueryFactory databaseQueryFactory,
            IAppDataSource appDataSource,
            IDataProtectionService dataProtectionService,
            ILog log)
        {
            Ensure.Argument.IsNotNull(apiFactory, nameof(apiFactory));
            Ensure.Argument.IsNotNull(timeService, nameof(timeService));
            Ensure.Argument.IsNotNull(unauthenticatedApiProvider, nameof(unauthenticatedApiProvider));
            Ensure.Argument.IsNotNull(analyticsService, nameof(analyticsService));
            Ensure.Argument.IsNotNull(databaseQueryFactory, nameof(databaseQueryFactory));
            Ensure.Argument.IsNotNull(appDataSource, nameof(appDataSource));
            Ensure.Argument.IsNotNull(dataProtectionService, nameof(dataProtectionService));
            Ensure.Argument.IsNotNull(log, nameof(log));

            this.apiFactory = apiFactory;
            this.timeService = timeService;
            this.unauthenticatedApiProvider = unauthenticatedApiProvider;
            this.analyticsService = analyticsService;
            this.databaseQueryFactory = databaseQueryFactory;
            this.appDataSource = appDataSource;
            this.dataProtectionService = dataProtectionService;
            this.log = log;
        }

        public bool CheckIfLoggedIn() => loggedInUser != null;

        public async Task<LoginResult> Login(INetworkingOAuthToken token)
        {
            Ensure.Argument.IsNotNull(token, nameof(token));
            // An empty access token fails before any request is made.
            if (string.IsNullOrEmpty(token.AccessToken))
                throw new LoginException(LoginErrorType.Unauthorized, "The accounts API returned no access token.");

            // The user is read with the new token before anything is saved, so a sign-in with
            // another account leaves the stored session untouched.
            var probeApi = createApi(() => token.AccessToken);
            var networkingUser = await probeApi.User.Get();
            var storedUser = await databaseQueryFactory.User.Get().Execute();

            // A different account returns a mismatch before any token or user is saved.
            if (storedUser != null && !sameEmail(storedUser.Email, networkingUser.Email))
                return new MismatchedUserLoginResult(networkingUser.Email);

            // Tokens must be saved before announceLogin, which builds its API from the saved
            // access token.
            saveTokens(token.AccessToken, token.RefreshToken);
            await storeUser(networkingUser, storedUser);

            announceLogin();
            return new AuthenticatedLoginResult();
        }

        public Task LoginWithSavedCredentials()
        {
            // A saved token that cannot be unprotected counts as missing too.
            if (string.IsNullOrEmpty(GetSavedAccessToken()))
                throw new LoginException(LoginErrorType.Unauthorized, "No saved credentials.");

            announceLogin();
            return Task.CompletedTask;
        }

        public string GetSavedAccessToken() => readProtected(AppDataKey.AccessToken);

        public Uri GetRefreshTokenUri()
        {
            var refreshToken = readProtected(AppDataKey.RefreshToken);
            // Null when no refresh token is saved.
            return string.IsNullOrEmpty(refreshToken)
                ? null
                : unauthenticatedApiProvider.Value.Accounts.GetRefreshTokenUri(refreshToken);
        }

        public Task RefreshToken(OAuthToken token)
        {
            Ensure.Argument.IsNotNull(token, nameof(token));

            // A refresh answer without a new refresh token keeps the old one.
            saveTokens(token.AccessToken, token.RefreshToken ?? readProtected(AppDataKey.RefreshToken));
            return Task.CompletedTask;
        }

        public void OnUserLoggedOut()
        {
            // Tokens are removed before the event, so subscribers already see no saved token.
            appDataSource.Remove(AppDataKey.AccessToken);
            appDataSource.Remove(AppDataKey.RefreshToken);
            loggedInUser = null;
            log.Info("User logged out.");
            userLoggedOut.OnNext(Unit.Default);
        }

        private void announceLogin()
        {
            // The delegate reads the saved token on every call, so a later refresh reaches this
            // API without rebuilding it.
            loggedInUser = new LoggedInUser(createApi(GetSavedAccessToken));
            log.Info("User logged in.");
            userLoggedIn.OnNext(loggedInUser);
        }

        private IWeldezaApi createApi(Func<string> accessToken)
            => apiFactory.Value.CreateApiWith(Credentials.WithAccessToken(accessToken), log, timeService.Value);

        private async Task storeUser(INetworkingUser user, User storedUser)
        {
            // The first sign-in creates the user with its server id. Later sign-ins update the
            // stored user and also take the default workspace.
            if (storedUser == null)
            {
                await databaseQueryFactory.User.Create(new CreateUserDto(
                    user.Id,
                    user.At,
                    user.Fullname,
                    user.Email,
                    user.ApiToken,
                    user.BeginningOfWeek,
                    user.ImageUrl,
                    user.Timezone,
                    user.AuthorizationUpdatedAt)).Execute();
                return;
            }

            await databaseQueryFactory.User.Update(new UpdateUserDto(
                user.At,
                user.Fullname,
                user.Email,
                user.ApiToken,
                user.BeginningOfWeek,
                user.DefaultWorkspaceId,
                user.ImageUrl,
                user.Timezone,
                user.AuthorizationUpdatedAt)).Execute();
        }

        private void saveTokens(string accessToken, string refreshToken)
        {
            appDataSource.Set(AppDataKey.AccessToken, dataProtectionService.Protect(accessToken));

            // An empty refresh token removes the saved one rather than keeping a stale value.
            if (string.IsNullOrEmpty(refreshToken))
                appDataSource.Remove(AppDataKey.RefreshToken);
            else
                appDataSource.Set(AppDataKey.RefreshToken, dataProtectionService.Protect(refreshToken));
        }

        private string readProtected(AppDataKey key)
        {
            // A missing or empty entry reads as no token.
            var stored = appDataSource.Get(key)?.Value;
            if (string.IsNullOrEmpty(stored))
                return null;

            try
            {
                return dataProtectionService.Unprotect(stored);
            }
            catch (Exception exception)
            {
                // A value protected for another user or machine cannot be read; it counts as no
                // token, so the user signs in again.
                log.Error(exception);
                analyticsService.Track(exception);
                return null;
            }
        }

        /// <summary>
        /// Emails are compared ignoring case.
        /// </summary>
        private static bool sameEmail(Email stored, Email signedIn)
            => string.Equals(stored.ToString(), signedIn.ToString(), StringComparison.OrdinalIgnoreCase);
    }
}
