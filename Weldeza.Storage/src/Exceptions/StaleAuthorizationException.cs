/*
 * Exception with a fixed message, built without parameters, saying authorization has updated.
 */
using System;

namespace Weldeza.Storage.Exceptions
{
    public class StaleAuthorizationException : Exception
    {
        public StaleAuthorizationException() : base("Authorization has updated. Sinceless pull is required.")
        {
        }
    }
}
