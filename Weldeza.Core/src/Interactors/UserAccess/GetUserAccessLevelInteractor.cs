using Weldeza.Core.Login;
using Weldeza.Shared;
using Weldeza.Shared.Logging;
using Weldeza.Storage.Settings;

namespace Weldeza.Core.Interactors.UserAccess
{
    /// <summary>
    /// Decides from stored data alone what the app may show at start: an outdated client or API
    /// blocks everything, no saved token means the login screen, and a token the server already
    /// rejected means the token-reset screen.
    /// </summary>
    internal sealed class GetUserAccessLevelInteractor : InteractorBase<AccessLevel>
    {
        private readonly IAccessRestrictionStorage accessRestrictionStorage;
        private readonly IUserAccessManager userAccessManager;

        public GetUserAccessLevelInteractor(
            ILog log,
            IAccessRestrictionStorage accessRestrictionStorage,
            IUserAccessManager userAccessManager)
            : base(log)
        {
            Ensure.Argument.IsNotNull(accessRestrictionStorage, nameof(accessRestrictionStorage));
            Ensure.Argument.IsNotNull(userAccessManager, nameof(userAccessManager));

            this.accessRestrictionStorage = accessRestrictionStorage;
            this.userAccessManager = userAccessManager;
        }

        protected override AccessLevel ExecuteInteractor()
        {
            if (accessRestrictionStorage.IsApiOutdated() || accessRestrictionStorage.IsClientOutdated())
                return AccessLevel.AccessRestricted;

            var accessToken = userAccessManager.GetSavedAccessToken();
            if (string.IsNullOrEmpty(accessToken))
                return AccessLevel.NotLoggedIn;

            return accessRestrictionStorage.IsUnauthorized(accessToken)
                ? AccessLevel.TokenRevoked
                : AccessLevel.LoggedIn;
        }
    }
}
