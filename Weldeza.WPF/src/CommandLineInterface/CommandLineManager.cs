using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using CommandLine;
using CommandLineInterface;
using Weldeza.Core.Analytics;
using Weldeza.Core.Analytics.Events;
using Weldeza.Core.Desktop.UI;
using Weldeza.Core.Interactors;
using Weldeza.Core.Interactors.UserAccess;
using Weldeza.Core.Services;
using Weldeza.Core.Sync;
using Weldeza.Shared.Analytics;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.DTO;
using Weldeza.Shared.Models.Sync;
using Weldeza.WPF.Extensions;
using Weldeza.WPF.Startup;

namespace Weldeza.WPF.CommandLineInterface
{
    /// <summary>
    /// Runs stop, continue or start verbs passed on the command line, both at launch and when later
    /// instances forward their arguments.
    /// </summary>
    internal class CommandLineManager
    {
        private readonly SingleInstanceAppManager appInstance;
        private readonly IDependencyContainer dependencyContainer;

        private bool commandActionHasCompleted;

        public CommandLineManager(SingleInstanceAppManager appInstance, string[] arguments, IDependencyContainer dependencyContainer)
        {
            this.dependencyContainer = dependencyContainer;
            this.appInstance = appInstance;

            // this is a mechanism to defer shut down until one command has been handled
            var result = new Parser(CommandLineManagerExtensions.DefaultParserSettings)
                .ParseArguments<StopOptions, ContinueOptions, StartOptions>(arguments);

            // A main instance launched only to run a verb is marked for shutdown, so it closes
            // once the command and the following sync are done.
            if (appInstance.IsMainInstance && result.Tag == ParserResultType.Parsed)
                appInstance.SetForShutDown();

            // StartWith feeds this instance's own arguments through the same path as forwarded
            // ones, handled on the main thread.
            appInstance.ArgumentsReceived
                .StartWith(arguments)
                .ObserveOnMainThread()
                .Subscribe(async c => await handleCommandLineArguments(c));
        }

        private async Task handleCommandLineArguments(IEnumerable<string> arguments)
        {
            // Cleared first so a sync finishing while this command runs cannot trigger shutdown
            // early.
            commandActionHasCompleted = false;

            if (arguments == null || arguments.None()) return;

            // Commands are ignored unless the access level already reports LoggedIn; nothing is
            // queued for later.
            if (dependencyContainer.InteractorFactory.User.GetAccessLevel().Execute() != AccessLevel.LoggedIn)
                return;

            var parser = new Parser(CommandLineManagerExtensions.DefaultParserSettings);

            var results = parser
                .ParseArguments<StopOptions, ContinueOptions, StartOptions>(arguments)
                .WithNotParsed(handleParseError);

            // Help, version and parse errors were already reported by handleParseError and run no
            // verb.
            if (results.Tag != ParserResultType.Parsed)
                return;

            // If for some reason the user is not logged in to Weldeza - login
            if (!dependencyContainer.UserAccessManager.CheckIfLoggedIn())
                await dependencyContainer.UserAccessManager.LoginWithSavedCredentials();

            // Wait until sync finish
            dependencyContainer.SyncManager.ProgressObservable.WherePrevious(p => p == SyncProgress.Syncing)
                .Where(p => p == SyncProgress.Synced).Subscribe(initiateShutdownIfNeeded);

            // At most one verb type is parsed, so only one of these three calls does work.
            await results.WithParsedAsync<StopOptions>(stopTimeEntry);
            await results.WithParsedAsync<ContinueOptions>(continueTimeEntry);
            await results.WithParsedAsync<StartOptions>(startTimeEntry);

            // Set only after the verb finishes; a sync completing afterwards is what lets
            // initiateShutdownIfNeeded close the app.
            commandActionHasCompleted = true;
        }

        /// <summary>
        /// Called on each Syncing to Synced transition; it shuts down only if the instance was
        /// marked for shutdown and the command has finished.
        /// </summary>
        private void initiateShutdownIfNeeded(SyncProgress progress)
        {
            if (appInstance.ShouldShutDown && commandActionHasCompleted)
                appInstance.InitiateShutdown();
        }

        private async Task stopTimeEntry(StopOptions options)
        {
            var pomodoroTimerService = dependencyContainer.PomodoroTimerService;
            var isDoingPomodoro = await pomodoroTimerService.IsRunning.FirstAsync();

            // While a pomodoro runs, stop skips the current session and leaves the time entry
            // alone.
            if (isDoingPomodoro)
            {
                await pomodoroTimerService.SkipRunningSession();
                return;
            }

            // Forces a full sync and waits for the next Syncing to Synced transition, so the stop
            // applies to the running entry as synced.
            dependencyContainer.SyncManager.ForceFullSync(SyncRequestOrigin.Manual);
            await dependencyContainer.SyncManager.ProgressObservable.WherePrevious(p => p == SyncProgress.Syncing).Where(p => p == SyncProgress.Synced).Take(1);

            await dependencyContainer.InteractorFactory.TimeEntries
                .StopRunningTimeEntry(TimeEntryStopOrigin.CommandLine)
                .Execute();
        }

        private async Task continueTimeEntry(ContinueOptions options)
        {
            await dependencyContainer.InteractorFactory.TimeEntries
                .Continue(null, options.Origin)
                .Execute();
        }

        private async Task startTimeEntry(StartOptions options)
        {
            var createDto = optionsToTimeEntryDto(options);

            await dependencyContainer.InteractorFactory.TimeEntries
                .CreateFromCli(createDto, origin: options.Origin)
                .Execute();
        }

        /// <summary>
        /// Start time is taken from the time service when the command runs; the Tags list wins over
        /// IndividualTags when it has any items.
        /// </summary>
        private CreateCliTimeEntryDto optionsToTimeEntryDto(StartOptions options)
            => new CreateCliTimeEntryDto(
                options.Description,
                dependencyContainer.TimeService.CurrentDateTime,
                options.Project, options.Task, options.Client, options.Workspace,
                options.Organization, options.Tags.Any() ? options.Tags : options.IndividualTags, options.Billable);

        /// <summary>
        /// Version and help requests are tracked as their own events, not as parse failures.
        /// </summary>
        private void handleParseError(IEnumerable<Error> errs)
        {
            if (errs.IsVersion())
            {
                dependencyContainer.AnalyticsService.Track(new CommandLineInterfaceEvent(CommandLineInterfaceEventType.VersionRequest));
                return;
            }

            if (errs.IsHelp())
            {
                dependencyContainer.AnalyticsService.Track(new CommandLineInterfaceEvent(CommandLineInterfaceEventType.HelpRequest));
                return;
            }

            // Failures are tracked as their tags joined by semicolons, e.g. two errors give
            // "Parser Failure. TagA;TagB".
            var errorTags = errs.Select(e => e.Tag).Join(";");
            dependencyContainer.AnalyticsService.Track(new CommandLineInterfaceParsingError($"Parser Failure. {errorTags}"));
        }
    }
}
