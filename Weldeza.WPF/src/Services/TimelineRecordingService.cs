using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Weldeza.Core;
using Weldeza.Core.Interactors;
using Weldeza.Core.Services;
using Weldeza.Core.Services.TimelineActivity;
using Weldeza.Shared.Models.DTO;

namespace Weldeza.WPF.Services
{
    /// <summary>
    /// While recording is on, every span a window stays in front (same app, same title) becomes a
    /// timeline event once another window comes to the front or recording is switched off.
    /// </summary>
    public sealed class TimelineRecordingService : ITimelineRecordingService
    {
        private static readonly TimeSpan shortestEvent = TimeSpan.FromSeconds(1);

        private readonly IInteractorFactory interactorFactory;
        private readonly IForegroundWindowInfoProvider foregroundWindowInfoProvider;
        private readonly ITimeService timeService;
        private readonly Subject<Unit> eventRecorded = new();
        private readonly SerialDisposable recording = new();
        private readonly object gate = new();

        private WindowInfo currentWindow;
        private DateTimeOffset currentWindowSince;

        public IObservable<Unit> EventRecorded => eventRecorded.AsObservable();

        public TimelineRecordingService(
            IInteractorFactory interactorFactory,
            IForegroundWindowInfoProvider foregroundWindowInfoProvider,
            ITimeService timeService)
        {
            this.interactorFactory = interactorFactory;
            this.foregroundWindowInfoProvider = foregroundWindowInfoProvider;
            this.timeService = timeService;
        }

        public void SwitchRecording(bool isOn)
        {
            if (isOn == (recording.Disposable is not null))
                return;

            if (!isOn)
            {
                recording.Disposable = null;
                windowChanged(null);
                return;
            }

            recording.Disposable = foregroundWindowInfoProvider.ForegroundWindowChanged
                .StartWith(foregroundWindowInfoProvider.GetForegroundWindowInfo())
                .Subscribe(windowChanged);
        }

        public void Dispose()
        {
            SwitchRecording(false);
            recording.Dispose();
        }

        private void windowChanged(WindowInfo window)
        {
            WindowInfo previous;
            DateTimeOffset since;
            var now = timeService.CurrentDateTime;
            lock (gate)
            {
                (previous, since) = (currentWindow, currentWindowSince);
                (currentWindow, currentWindowSince) = (window is { IsValid: true } ? window : null, now);
            }

            if (previous == null || now - since < shortestEvent)
                return;

            interactorFactory.TimelineEvents
                .Create(new CreateTimelineEventDto(since, now, previous.Title, previous.Filename))
                .Execute()
                .ContinueWith(created =>
                {
                    if (created.IsCompletedSuccessfully)
                        eventRecorded.OnNext(Unit.Default);
                });
        }
    }
}
