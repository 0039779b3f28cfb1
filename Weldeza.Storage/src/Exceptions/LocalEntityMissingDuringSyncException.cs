/*
 * InvalidOperationException subtype that carries only the message it is given.
 */
using System;

namespace Weldeza.Storage.Exceptions
{
    public class LocalEntityMissingDuringSyncException : InvalidOperationException
    {
        public LocalEntityMissingDuringSyncException(string message) : base(message)
        {
        }
    }
}
