/*
 * Completes a sign-in that returns to the app through a deep link. A link whose scheme begins with
 * the app's scheme plus the installation id is routed to the first screen on the main window's
 * navigation stack that implements IAuthenticationResponseHandler. That screen receives the code
 * and state query values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Weldeza.Core.Desktop.UI.Services;
using Weldeza.Shared;
using Weldeza.WPF.Windows;
using Weldeza.WPF.Extensions;

namespace Weldeza.WPF.Services.DeepLink
{
    internal class AuthDeepLinkActionHandler : IDeepLinkActionHandler
    {
        private readonly string installationId;

        /// <summary>
        /// Appending the installation id gives each installation its own scheme; for example, id 42
        /// yields the base scheme followed by -42.
        /// </summary>
        public string Scheme => Weldeza.Shared.Resources.WeldezaTrackUriScheme + $"-{installationId}";

        public string Protocol => "";

        public AuthDeepLinkActionHandler(string installationId)
        {
            this.installationId = installationId;
        }

        public bool CanHandle(Uri deepLink)
        {
            // This is a prefix test, not an equality test, so any scheme that starts with this
            // text is accepted.
            return deepLink.Scheme.StartsWith(Scheme);
        }

        public void Handle(Uri deepLink)
        {
            // Does nothing unless a main window exists and it is the app's MainWindow type.
            if (!(Application.Current.MainWindow is MainWindow window))
                return;

            // If no screen on the navigation stack implements IAuthenticationResponseHandler, the
            // link is ignored.
            var handler = window.ViewModel.Router.NavigationStack.OfType<IAuthenticationResponseHandler>().FirstOrDefault();
            if (handler is null) return;

            var queryParameters = deepLink.GetQueryStringParameters();

            // A missing code or state becomes an empty string rather than null.
            var code = queryParameters.GetValueOrDefault("code", "");
            var state = queryParameters.GetValueOrDefault("state", "");
            
            handler.HandleAuthenticationResponse(code, state);
        }
    }
}
