using System;

namespace Weldeza.Shared.Analytics
{
    public interface IAnalyticsService
    {
        void Track(IAnalyticsEvent analyticsEvent);

        void Track(Exception exception);

        /// <summary>
        /// Creates a new event on every call, which is why the event type needs a parameterless
        /// constructor.
        /// </summary>
        void Track<TEvent>() where TEvent : IAnalyticsEvent, new()
            => Track(new TEvent());
    }
}
