using System;

namespace Weldeza.Shared.Analytics.Sync
{
    /// <summary>
    /// A failure on the sync websocket: the exception (if any) and its kind for analytics.
    /// </summary>
    public class WebSocketError
    {
        public Exception Exception { get; }
        public SyncErrorType? Type { get; }

        public WebSocketError(Exception exception, SyncErrorType? type)
        {
            Exception = exception;
            Type = type;
        }
    }
}
