/*
 * Tells Sentry which exceptions to drop, since returning true from Filter keeps the exception from
 * being reported. That happens in two cases. One is a COMException whose error code is one of
 * three listed values. The other is an AggregateException whose inner exception is an
 * ObjectDisposedException with WebsocketClient in its stack trace.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Sentry.Extensibility;

namespace Weldeza.WPF.Services.Analytics
{
    public class CustomExceptionFilter : IExceptionFilter
    {
        public bool Filter(Exception ex)
        {
            if (isRenderThreadException(ex))
                return true;

            if (isWebsocketClientDisposedException(ex))
                return true;

            return false;
        }

        private static bool isRenderThreadException(Exception ex)
        {
            var exceptionsToIgnore = new[]
            {
                // https://stackoverflow.com/questions/43119717/how-can-i-diagnose-wpfs-error-recognizedrenderthreadexception
                0x80263001, 0xD0000701, 0x88980406
            };

            // Only the outer exception is tested, not its inner ones. ErrorCode is a signed int,
            // and literals such as 0x80263001 exceed int.MaxValue, so the code is cast to uint to
            // compare by bit pattern.
            return ex is COMException comEx && exceptionsToIgnore.Contains((uint)comEx.ErrorCode);
        }

        private static bool isWebsocketClientDisposedException(Exception ex)
        {
            if (ex is AggregateException aggregateException
                && aggregateException.InnerException is ObjectDisposedException objectDisposedException)
            {
                // Only InnerException, the first inner exception, is examined. A null stack trace
                // is treated as empty, so Contains cannot throw, and the match is a plain
                // substring test.
                return (objectDisposedException.StackTrace ?? "").Contains("WebsocketClient");
            }

            return false;
        }
    }
}
