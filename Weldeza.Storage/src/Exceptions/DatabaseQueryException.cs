/*
 * Exception for a failed database query. Its message names the given type's Name and points to the
 * inner exception, and it keeps a stack trace string supplied by the caller.
 */
using System;

namespace Weldeza.Storage.Exceptions
{
    public class DatabaseQueryException : Exception
    {
        public string OriginalStackTrace { get; }

        private static string defaultErrorMessage(Type type)
            => $"An error occured while executing a database query: {type.Name}. Check inner exception for more details.";

        public DatabaseQueryException(Type type, string stackTrace, Exception innerException)
            : base(defaultErrorMessage(type), innerException)
        {
            OriginalStackTrace = stackTrace;
        }
    }
}
