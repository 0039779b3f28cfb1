/*
 * Handles a deep-link URI it accepts, identified by scheme and protocol.
 */
using System;

namespace Weldeza.WPF.Services.DeepLink
{
    internal interface IDeepLinkActionHandler
    {
        string Scheme { get; }

        string Protocol { get; }

        bool CanHandle(Uri deepLink);

        void Handle(Uri deepLink);
    }
}
