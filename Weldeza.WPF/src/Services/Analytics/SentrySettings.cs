/*
 * Builds a callback that configures SentryOptions with the given DSN, the app version as
 * distribution, the current API environment name, and the custom exception filter.
 */
using System;
using Sentry;
using Weldeza.WPF.Startup;

namespace Weldeza.WPF.Services.Analytics
{
    internal static class SentrySettings
    {
        public static Action<SentryOptions> GetSentryOptions(string dsn)
        {
            // Nothing is read when GetSentryOptions is called. The version and the current
            // environment are read only when Sentry invokes the returned action.
            return options =>
            {
                options.Dsn = dsn;
                // Global mode keeps a single scope for the whole process, and AutoSessionTracking
                // records application sessions.
                options.IsGlobalModeEnabled = true;
                options.AutoSessionTracking = true;
                options.Distribution = AssemblyInfoReader.Version.ToString();
                options.Environment = ApiEnvironmentManager.CurrentEnvironment.ToString();
                options.AddExceptionFilter(new CustomExceptionFilter());
            };
        }
    }
}
