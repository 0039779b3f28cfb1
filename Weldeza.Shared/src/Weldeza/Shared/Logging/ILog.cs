/*
 * Logging contract with info, warning, error and crash levels, each taking optional destinations;
 * Error accepts either a message or an exception. LogDestinations is a flags enum whose only
 * member, File, is bit 0.
 */
using System;
using Weldeza.Shared;

namespace Weldeza.Shared.Logging
{
    [Flags]
    public enum LogDestinations
    {
        File = 1 << 0,
    }

    public interface ILog : IDisposable
    {
        void Info(string message, LogDestinations? destinations = null);
        void Warning(string message, LogDestinations? destinations = null);
        void Error(Either<string, Exception> data, LogDestinations? destinations = null);
        void Crash(Exception exception, LogDestinations? destinations = null);
    }
}
