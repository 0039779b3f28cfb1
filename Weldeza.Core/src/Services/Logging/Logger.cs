/*
 * Logs messages to a daily rolling text file through an asynchronous Serilog sink. The file lives
 * under local application data, in a folder named by the application directory's ToSha256 value,
 * so separate installations keep separate logs. Every public method routes through
 * getApplicableLoggers, which decides from the destination flags whether the file logger gets the
 * message.
 */
using System;
using System.IO;
using Serilog;
using Serilog.Events;
using Weldeza.Shared;
using Serilog.Core;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Logging;
using Serilog.Configuration;
using System.Collections.Generic;

namespace Weldeza.Core.Services.Logging
{
    public class Logger : ILog, IDisposable
    {
        private const int retainedFileCount = 14;

        private readonly Serilog.Core.Logger fileLogger;

        private readonly string applicationDirectory;

        public Logger(string applicationDirectory)
        {
            // This must be assigned before the logger is configured, because the sink setup reads
            // it.
            this.applicationDirectory = applicationDirectory;
            fileLogger = new LoggerConfiguration()
                .WriteTo.Async(c => setupFileLogging(c))
                .CreateLogger();
        }

        private void setupFileLogging(LoggerSinkConfiguration configuration)
        {
            var directoryInUserSpace = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "Weldeza Track",
                applicationDirectory.ToSha256(),
                "logs");

            // Creating a folder that already exists is not an error, so this runs on every
            // construction.
            Directory.CreateDirectory(directoryInUserSpace);

            var path = Path.Combine(
                directoryInUserSpace,
                "log.txt"
            );

            // Files roll over daily, at most retainedFileCount of them are kept, and the size
            // limit caps each file.
            configuration.File(
                path,
                outputTemplate: "{Timestamp:HH:mm:ss.fff} {Level:u3} :: {Message:lj}{NewLine}{Exception}",
                rollingInterval: RollingInterval.Day,
                retainedFileCountLimit: retainedFileCount,
                fileSizeLimitBytes: 1073741824); //1gb
        }

        public void Info(string message, LogDestinations? destinations = null)
            => getApplicableLoggers(destinations)
                .ForEach(logger => logger.Information(message));

        public void Warning(string message, LogDestinations? destinations = null)
            => getApplicableLoggers(destinations)
                .ForEach(logger => logger.Warning(message));

        public void Error(Either<string, Exception> data, LogDestinations? destinations = null)
        {
            foreach (var logger in getApplicableLoggers(destinations))
            {
                // Exceptions are logged through ToString, which includes the stack trace, as plain
                // error text rather than as attached exception data.
                var message = data.Match(
                    message => message,
                    exception => exception.ToString()
                );

                logger.Error(message);
            }
        }

        public void Crash(Exception exception, LogDestinations? destinations = null)
            => getApplicableLoggers(destinations)
                .ForEach(logger => logger.Fatal(exception, exception.Message));

        private IEnumerable<ILogger> getApplicableLoggers(LogDestinations? destinations = null)
        {
            // With no destinations, the file logger is used; with flags, it is used only when File
            // is among them, and otherwise the message goes nowhere.
            if (destinations == null)
            {
                yield return fileLogger;
                yield break;
            }

            if (destinations.Value.HasFlag(LogDestinations.File))
            {
                yield return fileLogger;
            }
        }

        public void Dispose()
        {
            // The final message is written before disposal, which flushes events still queued in
            // the async sink.
            fileLogger.Information("Logging stopped.");
            fileLogger.Dispose();
        }
    }
}
