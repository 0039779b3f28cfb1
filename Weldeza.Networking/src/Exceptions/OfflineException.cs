using System;
using System.Threading.Tasks;

namespace Weldeza.Networking.Exceptions
{
    /// <summary>
    /// No answer came from the server: it could not be reached, or the request timed out.
    /// </summary>
    public sealed class OfflineException : Exception
    {
        public bool HasTimedOut { get; }

        public OfflineException(Exception innerException)
            : base(innerException.Message, innerException)
        {
            HasTimedOut = innerException is TimeoutException or TaskCanceledException
                || innerException.InnerException is TimeoutException;
        }
    }
}
