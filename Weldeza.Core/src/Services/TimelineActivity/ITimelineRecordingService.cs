/*
 * Disposable recorder that can be switched on or off and emits Unit each time it records an event.
 */
using System;
using System.Reactive;
using Weldeza.Shared.Extensions.Reactive;
using Weldeza.Shared.Models;

namespace Weldeza.Core.Services.TimelineActivity
{
    public interface ITimelineRecordingService : IDisposable
    {
        IObservable<Unit> EventRecorded { get; }

        void SwitchRecording(bool isOn);
    }
}
