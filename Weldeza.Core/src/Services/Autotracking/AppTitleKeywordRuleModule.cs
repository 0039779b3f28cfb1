/*
 * Finds the first keyword rule that matches the foreground window's title and reports the result
 * to the autotracking service, either as a time entry creation request or as a "no rule matched"
 * signal. Each window change is moved onto the background scheduler, matched once, and shared by
 * two pipelines that pair the result with the latest preferences. Switch drops a pending, possibly
 * delayed, emission as soon as the next window change arrives. Both subscriptions are added to the
 * base module's Disposable, so disposing the module stops them.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Weldeza.Shared;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Extensions.Reactive;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Autotracking;
using Weldeza.Core.Interactors;

namespace Weldeza.Core.Services.Autotracking;

public sealed partial class AppTitleKeywordRuleModule : AutotrackingModule<AppTitleKeywordRule>
{
    private readonly ISchedulerProvider schedulerProvider;

    public AppTitleKeywordRuleModule(
        ImmutableList<AppTitleKeywordRule> rules,
        IAutotrackingRuleTriggerReceiver autotrackingService,
        IPreferencesInteractorFactory preferencesInteractorFactory,
        ISchedulerProvider schedulerProvider,
        IForegroundWindowInfoProvider foregroundWindowInfoProvider)
        : base(rules, autotrackingService)
    {
        this.schedulerProvider = schedulerProvider;

        // With an empty rule list no subscriptions are made, so this module never reports a
        // trigger or a non-match.
        if (Rules.Count == 0)
            return;

        var getPreferencesChanges = preferencesInteractorFactory.ObserveChanges()
            .Execute();

        // Share makes both pipelines below use one subscription and one rule lookup per window
        // change; a null element means no rule matched.
        var satisfyingRule = foregroundWindowInfoProvider.ForegroundWindowChanged
            .ObserveOn(schedulerProvider.BackgroundScheduler)
            .Select(firstSatisfyingRule)
            .Share();

        // WithLatestFrom drops window changes that arrive before preferences have emitted once.
        // Through Switch, with a 5 second delay, a window change 2 seconds after a match cancels
        // that match's request, so it is never relayed.
        satisfyingRule
            .WithLatestFrom(getPreferencesChanges, scheduleRuleTrigger)
            .Switch()
            .SubscribeWithRelay(autotrackingService.RuleTriggered)
            .DisposedBy(Disposable);

        // The mirror of the pipeline above: it emits only when no rule matched, and a later match
        // switches to an empty sequence, which cancels a pending delayed signal.
        satisfyingRule
            .WithLatestFrom(getPreferencesChanges, scheduleStopForNoMatch)
            .Switch()
            .SubscribeWithRelay(autotrackingService.NoRuleMatched)
            .DisposedBy(Disposable);
    }

    /// <summary>
    /// Copies the rule's settings into a request of type AppTitleKeyword with no duration, and uses
    /// the rule's ToString output as the title.
    /// </summary>
    private AutotrackingTimeEntryCreationRequest creationRequest(AutotrackingRule rule)
        => new AutotrackingTimeEntryCreationRequest(
            rule.Id,
            AutotrackingRuleType.AppTitleKeyword,
            rule.Description,
            rule.ProjectId,
            rule.TaskId,
            rule.TagsIds,
            rule.IsBillable,
            Duration: null,
            SkipWhenTimerIsRunning: rule.SkipWhenTimerIsRunning,
            StartWithoutConfirmation: rule.StartWithoutConfirmation,
            Title: rule.ToString());

    /// <summary>
    /// A null window or a blank title yields null, which reads as "no match"; otherwise the first
    /// matching rule in list order wins.
    /// </summary>
    private AutotrackingRule firstSatisfyingRule(WindowInfo window)
    {
        if (string.IsNullOrWhiteSpace(window?.Title))
            return null;

        return Rules.FirstOrDefault(rule => isRuleMatching(window.Title, rule));
    }

    private IObservable<Unit> scheduleStopForNoMatch(AutotrackingRule rule, Preferences preferences)
        => rule != null
            ? Observable.Empty<Unit>()
            : preferences.AutoTrackerDelayEnabled
                ? Observable.Return(Unit.Default).Delay(preferences.AutoTrackerDelay, schedulerProvider.BackgroundScheduler)
                : Observable.Return(Unit.Default);

    /// <summary>
    /// The delay applies only when it is enabled and the rule starts without confirmation; rules
    /// that need confirmation emit their request at once.
    /// </summary>
    private IObservable<AutotrackingTimeEntryCreationRequest> scheduleRuleTrigger(AutotrackingRule rule, Preferences preferences)
    {
        if (rule == null)
            return Observable.Empty<AutotrackingTimeEntryCreationRequest>();

        var creationRequestObservable = Observable
            .Return(rule)
            .Select(creationRequest);

        return preferences.AutoTrackerDelayEnabled && rule.StartWithoutConfirmation
           ? creationRequestObservable.Delay(preferences.AutoTrackerDelay, schedulerProvider.BackgroundScheduler)
           : creationRequestObservable;
    }
}
