/*
 * Declares a factory that builds an IWeldezaApi from credentials, a log and a time service.
 */
using Weldeza.Networking;
using Weldeza.Networking.Network;
using Weldeza.Shared.Logging;

namespace Weldeza.Core.Login
{
    public interface IApiFactory
    {
        IWeldezaApi CreateApiWith(Credentials credentials, ILog log, ITimeService timeService);
    }
}
