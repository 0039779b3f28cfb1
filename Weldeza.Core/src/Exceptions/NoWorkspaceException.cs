using System;

namespace Weldeza.Core.Exceptions
{
    /// <summary>
    /// The pull finished but the user has no workspace to work in.
    /// </summary>
    public sealed class NoWorkspaceException : Exception
    {
        public NoWorkspaceException()
            : base("The user has no accessible workspace.")
        {
        }
    }
}
