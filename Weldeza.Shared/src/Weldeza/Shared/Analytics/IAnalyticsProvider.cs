using System;

namespace Weldeza.Shared.Analytics
{
    /// <summary>
    /// One destination for analytics (a service, a log, ...).
    /// </summary>
    public interface IAnalyticsProvider
    {
        void Track(IAnalyticsEvent analyticsEvent);

        void Track(Exception exception);

        void SetUserId(long id);

        void ResetUserId();

        void SetProperty(string property, string value);
    }
}
