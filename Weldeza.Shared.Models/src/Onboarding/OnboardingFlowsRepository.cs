/*
 * Holds a fixed catalogue of onboarding steps grouped by flow, and answers lookups for the first,
 * next, last or a chosen step within one flow. The static constructor runs the step generator once
 * and groups its output into an immutable map keyed by flow, which every lookup reads. Steps
 * inside a flow are found by their Sequence number, starting at 1, so the next step is the one at
 * Sequence plus one.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace Weldeza.Shared.Models.Onboarding;

public record OnboardingStep(OnboardingFlowType Flow, OnboardingElement Element, int Sequence);

public static class OnboardingFlowsRepository
{
    private static readonly ImmutableDictionary<OnboardingFlowType, ImmutableList<OnboardingStep>> flowStepsMap;
        
    static OnboardingFlowsRepository()
    {
        flowStepsMap = getAllOnboardingFlowsSteps()
            .GroupBy(s => s.Flow)
            .ToImmutableDictionary(g => g.Key, g => g.ToImmutableList());
    }

    /// <summary>
    /// Returns null once the given step is the last of its flow; for Basic step 7, sequence 8
    /// matches nothing.
    /// </summary>
    public static OnboardingStep GetNextStep(OnboardingStep step)
        => GetStep(step.Flow, step.Sequence + 1);

    public static OnboardingStep GetLastStepFor(OnboardingFlowType flowType)
        => flowStepsMap[flowType].MaxBy(s => s.Sequence);

    public static OnboardingStep GetFirstStep(OnboardingFlowType flowType)
        => GetStep(flowType, 1);

    /// <summary>
    /// A flow type not listed in the generator throws KeyNotFoundException from the indexer, and
    /// two steps sharing a sequence make SingleOrDefault throw.
    /// </summary>
    public static OnboardingStep GetStep(OnboardingFlowType flowType, int sequence)
        => flowStepsMap[flowType].SingleOrDefault(step => step.Sequence == sequence);

    public static OnboardingStep GetStepByElement(OnboardingFlowType flowType, OnboardingElement element)
    {
        var stepForElement = flowStepsMap[flowType].SingleOrDefault(step => step.Element == element);
        // If the element is not in this flow, stepForElement is null, the lifted comparison with a
        // null int? is false for every step, and null is returned.
        return flowStepsMap[flowType].SingleOrDefault(step => step.Sequence == stepForElement?.Sequence);
    }

    private static IEnumerable<OnboardingStep> getAllOnboardingFlowsSteps()
    {
        yield return new OnboardingStep(OnboardingFlowType.Basic, OnboardingElement.TimerDescriptionField, 1);
        yield return new OnboardingStep(OnboardingFlowType.Basic, OnboardingElement.TimerStartButton, 2);
        yield return new OnboardingStep(OnboardingFlowType.Basic, OnboardingElement.TimerProjectButton, 3);
        yield return new OnboardingStep(OnboardingFlowType.Basic, OnboardingElement.TimerTagButton, 4);
        yield return new OnboardingStep(OnboardingFlowType.Basic, OnboardingElement.TimerBillableButton, 5);
        yield return new OnboardingStep(OnboardingFlowType.Basic, OnboardingElement.TimerStopButton, 6);
        yield return new OnboardingStep(OnboardingFlowType.Basic, OnboardingElement.ListViewEntry, 7);
            
        yield return new OnboardingStep(OnboardingFlowType.ManualMode, OnboardingElement.ManualModeSwitch, 1);
            
        yield return new OnboardingStep(OnboardingFlowType.CalendarView, OnboardingElement.CalendarViewTab, 1);
        yield return new OnboardingStep(OnboardingFlowType.CalendarView, OnboardingElement.CalendarSettingsForExternalCalendar, 2);
        yield return new OnboardingStep(OnboardingFlowType.CalendarView, OnboardingElement.CalendarSettingsForTimelineActivity, 3);

        yield return new OnboardingStep(OnboardingFlowType.PomodoroView, OnboardingElement.PomodoroViewTab, 1);

        yield return new OnboardingStep(OnboardingFlowType.ShortcutsFeaturesVisibility, OnboardingElement.Shortcuts, 1);

        // TimerDescriptionField also appears in Basic, but lookups stay within one flow, so the
        // two entries do not clash.
        yield return new OnboardingStep(OnboardingFlowType.TimeEntrySharing, OnboardingElement.TimerDescriptionField, 1);

        yield return new OnboardingStep(OnboardingFlowType.Autotracker, OnboardingElement.AutoTrackButton, 1);
    }
}
