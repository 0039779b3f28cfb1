using System;
using System.Threading.Tasks;

namespace Weldeza.Networking
{
    /// <summary>
    /// The service level the server reports with its responses. A new value is published when it
    /// changes, and on every explicit update request.
    /// </summary>
    public interface IApiServiceLevelProvider
    {
        IObservable<ServiceLevel> ApiServiceLevel { get; }

        Task RequestServiceLevelUpdate();
    }

    public enum ServiceLevel
    {
        Normal,
        Degraded,
        Critical
    }
}
