using System;

namespace Weldeza.Core.Exceptions
{
    /// <summary>
    /// An action needs a signed-in user, but no user is stored.
    /// </summary>
    public sealed class LoggedOutException : Exception
    {
        public LoggedOutException()
            : base("No user is logged in.")
        {
        }
    }
}
