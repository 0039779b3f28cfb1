/*
 * Registers the app as the handler of its URI schemes under the current user's registry classes,
 * then dispatches incoming links to action handlers. Links come from the launch argument and from
 * arguments forwarded to the running single instance. Each link is parsed as an absolute URI on
 * the main thread and given to the first action handler that accepts it. A registration failure is
 * tracked by analytics instead of stopping startup.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;
using Microsoft.Win32;
using Weldeza.Shared;
using Weldeza.Shared.Analytics;
using Weldeza.WPF.Extensions;
using Weldeza.WPF.Startup;

namespace Weldeza.WPF.Services.DeepLink
{
    internal class DeepLinkHandler
    {
        private readonly IReadOnlyCollection<IDeepLinkActionHandler> actionHandlers;
        private readonly IAnalyticsService analyticsService;

        public DeepLinkHandler(SingleInstanceAppManager appInstance, IAnalyticsService analyticsService, string installationId, string link)
        {
            this.analyticsService = analyticsService;

            actionHandlers = new IDeepLinkActionHandler[]
            {
                new AuthDeepLinkActionHandler(installationId)
            };

            // Registration runs on every construction, before the subscription. Existing keys are
            // reopened and their values overwritten.
            installProtocols();

            // Only the first forwarded argument is taken as a link. StartWith puts the launch link
            // ahead of later ones so it is handled first. ObserveOnMainThread moves handling onto
            // the UI thread, because handlers read the main window.
            appInstance.ArgumentsReceived
                .Select(arguments => arguments.FirstOrDefault())
                .StartWith(link)
                .ObserveOnMainThread()
                .Subscribe(handleDeepLink);
        }


        private void installProtocols()
        {
            foreach (var handler in actionHandlers)
            {
                // Each action handler's scheme is registered with its own protocol value. A
                // failure is tracked, and the loop carries on with the next scheme.
                installProtocol(handler.Scheme, handler.Protocol).OnError(analyticsService.Track);
            }

            // The bare base scheme is also registered so such links start the app. The only action
            // handler here matches the suffixed scheme, so a bare-scheme link is not dispatched.
            installProtocol(Weldeza.Shared.Resources.WeldezaTrackUriScheme).OnError(analyticsService.Track);
        }

        private void handleDeepLink(string deepLink)
        {
            // Null, empty or relative strings are dropped without notice, for example when the app
            // was launched without a link.
            if (!Uri.TryCreate(deepLink, UriKind.Absolute, out var uri))
            {
                return;
            }

            // Only the first matching handler runs, and if none matches, the link is ignored.
            var handler = actionHandlers.FirstOrDefault(handler => handler.CanHandle(uri));
            handler?.Handle(uri);
        }

        private static Exception error(string segment) => new Exception($"Error in creating DeepLink protocol: {segment}");

        private static Result<Unit, Exception> installProtocol(string scheme, string protocol = "")
        {
            try
            {
                // Keys under HKEY_CURRENT_USER\Software\Classes register the scheme for the
                // current user only. If OpenSubKey returns null, the next line throws, and the
                // catch below turns that into a failed result.
                var softwareKey = Registry.CurrentUser.OpenSubKey("Software", true);
                var protocolsKey = softwareKey.OpenSubKey("Classes", true);

                // The scheme key is reused if present and created otherwise. The URL Protocol
                // value is what marks the key as a URL scheme for Windows.
                var uriKey = protocolsKey.OpenSubKey(scheme, true) ?? protocolsKey.CreateSubKey(scheme);
                if (uriKey == null)
                    return error("uriKey");
                uriKey.SetValue("URL Protocol", protocol);

                var commandKey = uriKey.OpenSubKey(@"shell\open\command", true) ?? uriKey.CreateSubKey(@"shell\open\command");
                if (commandKey == null)
                    return error("commandKey");
                // The default value of shell\open\command is the launch command: the quoted path
                // of this executable followed by the quoted link, which Windows puts in place of
                // %1.
                commandKey.SetValue("", $"\"{Process.GetCurrentProcess().MainModule.FileName}\" \"%1\"");

                return Unit.Default;
            }
            catch (Exception e)
            {
                // Any exception, such as denied registry access, is returned as the failed result
                // rather than thrown.
                return e;
            }
        }
    }
}
