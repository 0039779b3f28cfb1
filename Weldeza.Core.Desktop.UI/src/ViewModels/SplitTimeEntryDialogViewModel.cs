/*
 * Drives a dialog that splits one time entry into two consecutive parts. The view reports the
 * heights of the two parts. While the view model is active, each change to a height or to the
 * preferences turns the height ratio into a first-part duration and formats both parts' time
 * ranges and durations. The Split command then sends the entry, the last computed first-part
 * duration and the input's origin to the split interactor.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Weldeza.Core.Analytics.Events;
using Weldeza.Core.Desktop.UI.ViewModels.Base;
using Weldeza.Core.Interactors;
using Weldeza.Shared;
using Weldeza.Shared.Analytics;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Model.Extensions;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.DTO;
using Weldeza.Shared.Models.Extensions;

namespace Weldeza.Core.Desktop.UI.ViewModels;

public class SplitTimeEntryDialogViewModel : ReactiveObject, ILoadableViewModel<SplitTimeEntryDialogViewModelInput>, IActivatableViewModel
{
    private readonly IInteractorFactory interactorFactory;
    private readonly TimeEntry timeEntry;

    [ReactiveUI.Fody.Helpers.Reactive] public double FirstPartHeight { get; set; }

    [ReactiveUI.Fody.Helpers.Reactive] public double SecondPartHeight { get; set; }

    [ReactiveUI.Fody.Helpers.Reactive] public string FirstPartStartStopTimeString { get; set; }

    [ReactiveUI.Fody.Helpers.Reactive] public string SecondPartStartStopTimeString { get; set; }

    [ReactiveUI.Fody.Helpers.Reactive] public string FirstPartDurationString { get; set; }

    [ReactiveUI.Fody.Helpers.Reactive] public string SecondPartDurationString { get; set; }

    public string Description { get; }

    public string ProjectInfo { get; }

    public string ProjectColor { get; }

    public TimeSpan Duration { get; }

    public TimeSpan SplitStep { get; }

    public IObservable<bool> HideStartAndEndTimes { get; }

    public ReactiveCommand<Unit, Unit> Split { get; }

    public ViewModelActivator Activator { get; } = new ViewModelActivator();

    /// <summary>
    /// Written by calculateStartStopTimesAndDuration and read by splitTimeEntry. It stays
    /// TimeSpan.Zero until a calculation runs with two nonzero heights.
    /// </summary>
    private TimeSpan firstPartDuration;
    private readonly SplitTimeEntryDialogViewModelInput input;

    public SplitTimeEntryDialogViewModel(
        IInteractorFactory interactorFactory,
        ITimeService timeService,
        IAnalyticsService analyticsService,
        SplitTimeEntryDialogViewModelInput input)
    {
        this.interactorFactory = interactorFactory;
        this.input = input;

        timeEntry = input.TimeEntryToSplit;
        // Computed once, using the time at construction, so the split uses the duration as it was
        // when the dialog opened.
        Duration = timeEntry.GetOrCalculateDuration(timeService.CurrentDateTime);
        SplitStep = TimeSpan.FromMinutes(5);
        Description = timeEntry.Description;
        ProjectInfo = timeEntry.Project?.Name
        + timeEntry.Task?.Name.FormatTask()
        + timeEntry.Project?.Client?.Name.FormatClient();
        // A fixed default color is used when there is no project or the project has no color.
        ProjectColor = timeEntry.Project?.Color ?? "#B5BCC0";
        HideStartAndEndTimes = interactorFactory.Workspaces
            .ObserveHideStartAndEndTimesPreference(timeEntry.WorkspaceId)
            .Execute();
        Split = ReactiveCommand.CreateFromTask(splitTimeEntry);

        analyticsService.Track(new ScreenVisitedEvent(AppScreen.SplitTimeEntry));

        this.WhenActivated(onActivated);
    }

    private async Task splitTimeEntry()
    {
        await interactorFactory
            .TimeEntries
            .Split(new SplitTimeEntryDto(timeEntry, firstPartDuration, input.Origin))
            .Execute();
    }

    private void onActivated(CompositeDisposable disposables)
    {
        // DistinctUntilChanged drops consecutive preference values that compare equal, so repeated
        // identical preferences do not trigger another recalculation.
        var preferences = interactorFactory.Preferences.ObserveChanges().Execute().DistinctUntilChanged();

        // CombineLatest waits until both the heights and the preferences have produced a value,
        // then recalculates whenever either changes. The subscription is disposed on deactivation.
        this.WhenAnyValue(
            vm => vm.FirstPartHeight,
            vm => vm.SecondPartHeight
        ).CombineLatest(preferences)
        .Subscribe(calculateStartStopTimesAndDuration)
        .DisposeWith(disposables);
    }

    private void calculateStartStopTimesAndDuration((double firstPart, double secondPart) height, Preferences preferences)
    {
        var (firstPartHeight, secondPartHeight) = height;
        // Nothing is updated until both parts have a nonzero height, which also keeps totalHeight
        // from being zero in the division below.
        if (firstPartHeight is 0 || secondPartHeight is 0)
            return;

        var totalHeight = firstPartHeight + secondPartHeight;
        var firstPartRatio = firstPartHeight / totalHeight;
        var startDate = timeEntry.Start;

        // Example: heights 30 and 90 with a 60-minute entry give a ratio of 0.25, which is 15
        // minutes before rounding with the 5-minute step.
        firstPartDuration = TimeSpan
            .FromMinutes(Duration.TotalMinutes * firstPartRatio)
            .RoundToNearestMinutes((int)SplitStep.TotalMinutes);
        // If rounding lands above the total, the first part is capped at Duration, which keeps
        // secondPartDuration at zero or more.
        if (firstPartDuration > Duration)
            firstPartDuration = Duration;

        var secondPartDuration = Duration - firstPartDuration;
        // The second part starts where the first ends, so together the two parts cover the
        // original span.
        var splitDate = startDate + firstPartDuration;

        FirstPartStartStopTimeString = formatStartStopTime(startDate, firstPartDuration, preferences.TimeOfDayFormat);
        SecondPartStartStopTimeString = formatStartStopTime(splitDate, secondPartDuration, preferences.TimeOfDayFormat);

        FirstPartDurationString = firstPartDuration.ToFormattedString(preferences.DurationFormat);
        SecondPartDurationString = secondPartDuration.ToFormattedString(preferences.DurationFormat);
    }

    /// <summary>
    /// Both ends are converted to local time before formatting, and the end is computed as start
    /// plus duration.
    /// </summary>
    private static string formatStartStopTime(DateTimeOffset startTime, TimeSpan duration, TimeFormat timeFormat)
        => $"{startTime.ToLocalTime().TimeOfDay.ToFormattedTimeOfDay(timeFormat)} - {startTime.Add(duration).ToLocalTime().TimeOfDay.ToFormattedTimeOfDay(timeFormat)}";
}
