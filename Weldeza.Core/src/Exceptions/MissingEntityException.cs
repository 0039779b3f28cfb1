using System;

namespace Weldeza.Core.Exceptions
{
    /// <summary>
    /// An entity the caller expected to exist, such as the current user or the default
    /// workspace, is not stored.
    /// </summary>
    public sealed class MissingEntityException : Exception
    {
        public MissingEntityException(string message = "A required entity is missing.")
            : base(message)
        {
        }
    }
}
