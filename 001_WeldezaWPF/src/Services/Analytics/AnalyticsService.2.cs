using System;
using System.Collections.Immutable;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Weldeza.Shared;
using Weldeza.Shared.Analytics;
using Weldeza.Shared.Extensions;

#nullable enable

namespace Weldeza.WPF.Services.Analytics
{
    /// <summary>
    /// Fans every call out to all providers; SafeForEach is used so one provider's failure is meant
    /// not to stop the others.
    /// </summary>
    public class AnalyticsService : IAnalyticsService, IAnalyticsProvider
    {
        private readonly ImmutableList<IAnalyticsProvider> providers;

        public AnalyticsService(params IAnalyticsProvider[]? providers)
        {
            // Passing null or no providers gives an empty list, so every call becomes a no-op.
            this.providers = providers?.ToImmutableList() ?? ImmutableList<IAnalyticsProvider>.Empty;
        }

        public void ResetUserId()
            => providers.SafeForEach(p => p.ResetUserId());

        public void SetProperty(string property, string value)
            => providers.SafeForEach(p => p.SetProperty(property, value));

        public void SetUserId(long id)
            => providers.SafeForEach(p => p.SetUserId(id));

        public void Track(IAnalyticsEvent analyticsEvent)
            => providers.SafeForEach(p => p.Track(analyticsEvent));

        public void Track(Exception ex)
            => providers.SafeForEach(p => p.Track(ex));
    }

    public sealed class AppCenterAnalyticsProvider : IAnalyticsProvider
    {
        public void Track(IAnalyticsEvent analyticsEvent)
            => Microsoft.AppCenter.Analytics.Analytics.TrackEvent(analyticsEvent.GetName(), analyticsEvent.ToPropertyMap());

        public void Track(Exception ex)
            => Crashes.TrackError(ex);

        public void SetUserId(long id)
            => setAppCenterUserId(id.ToString());

        /// <summary>
        /// An empty id is passed to clear the user in App Center.
        /// </summary>
        public void ResetUserId()
            => setAppCenterUserId("");

        /// <summary>
        /// Swallows every failure because logging it would route back into analytics.
        /// </summary>
        private void setAppCenterUserId(string id)
        {
            try
            {
                AppCenter.SetUserId(id);
            }
            catch
            {
                // This is already the AnalyticsProvider, so no need for other ways of logging the failure
            }
        }

        /// <summary>
        /// App Center receives no custom properties from this provider.
        /// </summary>
        public void SetProperty(string property, string value)
        {
        }
    }
}
