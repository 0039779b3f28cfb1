using System;
using Weldeza.Core.Analytics.Events;

namespace Weldeza.Core.Login
{
    public sealed class LoginException : Exception
    {
        public LoginErrorType Type { get; }

        /// <summary>
        /// Without a message, the text names the error type.
        /// </summary>
        public LoginException(LoginErrorType type, string message = null)
            : base(message ?? $"Login failed: {type}.")
        {
            Type = type;
        }
    }
}
