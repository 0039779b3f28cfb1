/*
 * Loads autotracking rules, builds one module per rule type from the enabled rules, and decides
 * whether a triggered rule starts a time entry. Initialize must run before anything else is wired:
 * it loads the rules, rebuilds the modules on every rule-list change, and joins RuleTriggered and
 * NoRuleMatched with the latest running entry and preferences. Each module gets this service as
 * its trigger receiver and pushes requests into RuleTriggered. processTriggeredRule filters those
 * requests, may ask the user through AskForConfirmation, and then creates the entry. NoRuleMatched
 * can stop a running entry that autotracking started.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using Weldeza.Core.Analytics;
using Weldeza.Core.Extensions;
using Weldeza.Core.Interactors;
using Weldeza.Shared;
using Weldeza.Core.Analytics.Events;
using Weldeza.Shared.Analytics;
using Weldeza.Shared.Extensions.Reactive;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Models.Analytics;
using Weldeza.Shared.Models.Autotracking;
using Weldeza.Shared.Models.DTO;
using Weldeza.Storage.Queries;
using Weldeza.Shared.Models;

namespace Weldeza.Core.Services.Autotracking
{
    public class AutotrackingService : IAutotrackingService, IAutotrackingRuleTriggerReceiver
    {
        private readonly IInteractorFactory interactorFactory;
        private readonly IDatabaseQueryFactory databaseQueryFactory;
        private readonly ISchedulerProvider schedulerProvider;
        private readonly IForegroundWindowInfoProvider foregroundWindowInfoProvider;
        private readonly ITimeService timeService;
        private readonly IPomodoroTimerService pomodoroTimerService;
        private readonly IAnalyticsService analyticsService;
        
        /// <summary>
        /// Starts empty. Each OnNext from RefreshAutotrackingRules or UpdateRules rebuilds the
        /// modules once Initialize has subscribed.
        /// </summary>
        private readonly BehaviorSubject<ImmutableList<AutotrackingRule>> rules =
            new BehaviorSubject<ImmutableList<AutotrackingRule>>(ImmutableList<AutotrackingRule>.Empty);
        /// <summary>
        /// Buffer size 1 lets subscribers that arrive after Initialize finishes still receive the
        /// single completion signal.
        /// </summary>
        private readonly ReplaySubject<Unit> isInitialized =
            new ReplaySubject<Unit>(1);
        /// <summary>
        /// Stays false until Initialize subscribes it to the pomodoro service. The rule handlers
        /// read its Value synchronously.
        /// </summary>
        private readonly BehaviorSubject<bool> isPomodoroRunning = 
            new BehaviorSubject<bool>(false);
        
        public Relay<AutotrackingTimeEntryCreationRequest> RuleTriggered { get; } =
            new Relay<AutotrackingTimeEntryCreationRequest>();
        public Relay<Unit> NoRuleMatched { get; } = new Relay<Unit>();
        
        public ImmutableList<AutotrackingRule> Rules => rules.Value;
        public IObservable<AutotrackingTimeEntryCreationConfirmationContext> AskForConfirmation { get; }
        public IObservable<Unit> IsInitialized { get; }

        private readonly Subject<AutotrackingTimeEntryCreationConfirmationContext> askForConfirmation =
            new Subject<AutotrackingTimeEntryCreationConfirmationContext>();

        private AppTitleKeywordRuleModule appTitleKeywordRuleModule;
        private AtSpecificTimeRuleModule atSpecificTimeRuleModule;
        private readonly CompositeDisposable modulesDisposable = new CompositeDisposable();
        
        private IObservable<TimeEntry> runningTimeEntry;

        /// <summary>
        /// Stays false until the first preferences value arrives, so triggers before that are
        /// ignored.
        /// </summary>
        private readonly BehaviorSubject<bool> isAutotrackingEnabled =
            new BehaviorSubject<bool>(false);

        public AutotrackingService(
            IInteractorFactory interactorFactory,
            IDatabaseQueryFactory databaseQueryFactory,
            ISchedulerProvider schedulerProvider,
            IForegroundWindowInfoProvider foregroundWindowInfoProvider,
            ITimeService timeService,
            IPomodoroTimerService pomodoroTimerService,
            IAnalyticsService analyticsService)
        {
            this.interactorFactory = interactorFactory;
            this.databaseQueryFactory = databaseQueryFactory;
            this.schedulerProvider = schedulerProvider;
            this.foregroundWindowInfoProvider = foregroundWindowInfoProvider;
            this.timeService = timeService;
            this.pomodoroTimerService = pomodoroTimerService;
            this.analyticsService = analyticsService;

            IsInitialized = isInitialized.AsObservable();
            // Confirmation contexts are delivered on the main scheduler, no matter which thread
            // raised the trigger.
            AskForConfirmation = askForConfirmation
                .ObserveOn(schedulerProvider.MainScheduler);
        }

        public async Task Initialize()
        {
            // The rules load first. Subscribing to the BehaviorSubject then replays the current
            // list immediately, so the modules are built once with the loaded rules.
            await RefreshAutotrackingRules();

            rules.Subscribe(onRulesChanged);

            // ShareReplay(1) lets both WithLatestFrom pipelines share one query and always see the
            // last running entry, which may be null.
            runningTimeEntry = interactorFactory
                .TimeEntries
                .ObserveRunningTimeEntry(includeContext: true)
                .Execute()
                .ShareReplay(1);
            
            pomodoroTimerService.IsRunning
                .Subscribe(isPomodoroRunning);
            
            // WithLatestFrom drops any trigger that arrives before the running-entry stream has
            // emitted once.
            RuleTriggered
                .WithLatestFrom(runningTimeEntry, (request, runningTimeEntry) => (request, runningTimeEntry))
                .Subscribe(processTriggeredRule);
            
            var preferences = interactorFactory
                .Preferences
                .ObserveChanges()
                .Execute();
            // A no-match signal is handled only after both the running entry and the preferences
            // have emitted.
            NoRuleMatched.WithLatestFrom(runningTimeEntry, preferences, (_, te, prefs)
                    => (te, prefs))
                .Subscribe(processNoRuleMatched);
            
            // Only changes of the enabled flag reach the subject.
            preferences
                .Select(p => p.AutotrackingEnabled)
                .DistinctUntilChanged()
                .Subscribe(isAutotrackingEnabled);
            
            // Signalled last, after every pipeline is wired.
            isInitialized.OnNext(Unit.Default);
        }

        /// <summary>
        /// Replaces the whole rule list with the database contents. Once Initialize has subscribed,
        /// this rebuilds every module.
        /// </summary>
        public async Task RefreshAutotrackingRules()
        {
            var autotrackingRules = await databaseQueryFactory
                .GetAll<AutotrackingRule>()
                .Execute();
            rules.OnNext(autotrackingRules);
        }

        /// <summary>
        /// The checks run in order, and the first failing one ends processing. For example, with a
        /// timer running and SkipWhenTimerIsRunning set, nothing is created and the user is not
        /// asked.
        /// </summary>
        private async Task processTriggeredRule(
            AutotrackingTimeEntryCreationRequest request, TimeEntry runningTimeEntry)
        {
            if (!isAutotrackingEnabled.Value) return;
            if (isPomodoroRunning.Value) return;
            
            var isTimeEntryRunning = runningTimeEntry != null;
            
            if (isTimeEntryRunning && request.SkipWhenTimerIsRunning) return;
            if (isRunningTimeEntryBasedOnSameRule(request, runningTimeEntry)) return;
            // This waits, with no time limit, until the UI reports a result through the context.
            if (!request.StartWithoutConfirmation) {
                var isConfirmed = await  askUserForConfirmation(request);
                if (!isConfirmed) return;
            }
            // Tracked only after confirmation succeeds, just before the entry is created.
            analyticsService.Track(new AutoTrackerRuleTriggeredEvent("windows"));
            await startTimeEntryFromRule(request);
        }

        /// <summary>
        /// Stops only entries carrying an AutotrackingContext, and only while autotracking and the
        /// stop-on-no-match preference are both on.
        /// </summary>
        private async Task processNoRuleMatched(TimeEntry runningTimeEntry, Preferences preferences)
        {
            if (!isAutotrackingEnabled.Value) return;
            if (!preferences.AutoTrackerStopOnNoRuleMatchEnabled) return;
            if (isPomodoroRunning.Value) return;
            if (runningTimeEntry?.AutotrackingContext == null) return;
            
            await interactorFactory
                .TimeEntries
                .StopRunningTimeEntry(TimeEntryStopOrigin.Autotracking, includeContext: true)
                .Execute();
        }
        
        /// <summary>
        /// Only app-title-keyword requests are deduplicated, so an at-specific-time request always
        /// passes this check. For example, if the running entry came from rule 7 and a request from
        /// rule 9 has the same description, project and task, this returns true.
        /// </summary>
        private bool isRunningTimeEntryBasedOnSameRule(
            AutotrackingTimeEntryCreationRequest request, TimeEntry timeEntry)
        {
            if (request.RuleType != AutotrackingRuleType.AppTitleKeyword || timeEntry == null)
                return false;
            
            var timeEntryRuleId = getAutotrackingRuleId(timeEntry);
            // An entry without autotracking context is compared field by field.
            if (!timeEntryRuleId.HasValue)
                return isSameDescriptionAndProject(request, timeEntry.Description, timeEntry.ProjectId, timeEntry.TaskId);
            
            if (request.RuleId == timeEntryRuleId) return true;
            // Looks up the entry's originating rule in the current list. If that rule is no longer
            // present, the request is not treated as a duplicate.
            var rule = rules.Value.FirstOrDefault(rule => rule.Id == timeEntryRuleId);
            if (rule == null) return false;

            return isSameDescriptionAndProject(request, rule.Description, rule.ProjectId, rule.TaskId);
        }

        /// <summary>
        /// The context carries a callback that completes the task. TrySetResult keeps only the
        /// first reported answer and ignores later ones.
        /// </summary>
        private async Task<bool> askUserForConfirmation(AutotrackingTimeEntryCreationRequest request)
        {
            var confirmationTask = new TaskCompletionSource<bool>();
            var context = new AutotrackingTimeEntryCreationConfirmationContext(request, result => confirmationTask.TrySetResult(result));
            askForConfirmation.OnNext(context);
            return await confirmationTask.Task;
        }

        /// <summary>
        /// The entry starts at the current time. A null description becomes "", and a 90-minute
        /// Duration becomes 5400 seconds, while null stays null. The rule id goes into
        /// AutotrackingContext, so later deduplication and no-match stopping recognise the entry.
        /// </summary>
        private async Task startTimeEntryFromRule(AutotrackingTimeEntryCreationRequest request)
        {
            var workspaceId = await getWorkspaceId(request);

            var dto = new CreateTimeEntryDto(
                request.Description ?? "",
                timeService.CurrentDateTime,
                (long?)request.Duration?.TotalSeconds,
                request.IsBillable,
                workspaceId,
                request.ProjectId,
                request.TaskId,
                request.TagIds,
                Array.Empty<long>(),
                new AutotrackingContext(request.RuleId));

            await interactorFactory
                .TimeEntries
                .Create(dto, TimeEntryStartOrigin.Autotracking, true)
                .Execute();
        }

        /// <summary>
        /// Uses the project's workspace when the request names a project, otherwise the default
        /// workspace.
        /// </summary>
        private async Task<long> getWorkspaceId(AutotrackingTimeEntryCreationRequest request)
        {
            if (!request.ProjectId.HasValue) return await getDefaultWorkspaceId();
            var project = await interactorFactory.Projects.GetById(request.ProjectId.Value).Execute();
            return project.WorkspaceId;
        }

        private Task<long> getDefaultWorkspaceId() =>
            interactorFactory
                .Workspaces
                .GetDefault()
                .Execute()
                .Select(ws => ws.Id);

        public void UpdateRules(IEnumerable<AutotrackingRule> updatedRules)
        {
            rules.OnNext(updatedRules.ToNewImmutableList());
        }

        /// <summary>
        /// Clear disposes the previous modules first. Without it, old modules would keep their
        /// subscriptions and fire duplicate triggers next to the new ones.
        /// </summary>
        private void onRulesChanged(ImmutableList<AutotrackingRule> rules)
        {
            modulesDisposable.Clear();
            setupAppTitleKeywordRules(rules);
            setupAtSpecificTimeRules(rules);
        }

        private void setupAppTitleKeywordRules(ImmutableList<AutotrackingRule> rules)
        {
            var appTitleKeywordRules = getRulesOfType<AppTitleKeywordRule>(rules);

            appTitleKeywordRuleModule = new AppTitleKeywordRuleModule(
                appTitleKeywordRules,
                this,
                interactorFactory.Preferences,
                schedulerProvider,
                foregroundWindowInfoProvider);
            
            appTitleKeywordRuleModule
                .DisposedBy(modulesDisposable);
        }
        
        private void setupAtSpecificTimeRules(ImmutableList<AutotrackingRule> rules)
        {
            var atSpecificTimeRules = getRulesOfType<AtSpecificTimeRule>(rules);

            atSpecificTimeRuleModule = new AtSpecificTimeRuleModule(
                atSpecificTimeRules,
                this,
                timeService);
            
            atSpecificTimeRuleModule
                .DisposedBy(modulesDisposable);
        }

        /// <summary>
        /// Filters by runtime type and keeps only enabled rules, so a disabled rule never reaches a
        /// module.
        /// </summary>
        private ImmutableList<T> getRulesOfType<T>(ImmutableList<AutotrackingRule> rules)
            where T : AutotrackingRule
            => rules.OfType<T>()
                .Where(rule => rule.Enabled)
                .ToImmutableList();

        private bool isAutotrackingTimeEntry(TimeEntry timeEntry)
            => timeEntry?.AutotrackingContext != null;

        /// <summary>
        /// The null-forgiving operator relies on the context check just before it.
        /// </summary>
        private long? getAutotrackingRuleId(TimeEntry timeEntry)
            => isAutotrackingTimeEntry(timeEntry) ? timeEntry.AutotrackingContext!.AutotrackingRuleId : null;

        /// <summary>
        /// Null values compare equal to each other, so two requests without project or task can
        /// still match.
        /// </summary>
        private static bool isSameDescriptionAndProject(AutotrackingTimeEntryCreationRequest request, string description, long? projectId, long? taskId)
            => request.Description == description && request.ProjectId == projectId && request.TaskId == taskId;

        /// <summary>
        /// Disposes the modules. After the first call, further calls return at once.
        /// </summary>
        public void Dispose()
        {
            if (modulesDisposable.IsDisposed) return;
            modulesDisposable.Dispose();
        }
    }
}
