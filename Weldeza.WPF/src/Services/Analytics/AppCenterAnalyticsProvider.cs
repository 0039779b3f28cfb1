/*
 * Sends analytics to App Center. Events go to Analytics.TrackEvent under the event's name, with
 * its property map. Exceptions go to Crashes.TrackError. Setting and resetting the user both go
 * through one helper that sets the App Center user ID.
 */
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
    public sealed class AppCenterAnalyticsProvider : IAnalyticsProvider
    {
        public void Track(IAnalyticsEvent analyticsEvent)
            => Microsoft.AppCenter.Analytics.Analytics.TrackEvent(analyticsEvent.GetName(), analyticsEvent.ToPropertyMap());

        public void Track(Exception ex)
            => Crashes.TrackError(ex);

        public void SetUserId(long id)
            => setAppCenterUserId(id.ToString());

        public void ResetUserId()
            => setAppCenterUserId("");

        private void setAppCenterUserId(string id)
        {
            // Any exception from SetUserId is swallowed, so neither SetUserId nor ResetUserId can
            // throw.
            try
            {
                AppCenter.SetUserId(id);
            }
            catch
            {
                // This is already the AnalyticsProvider, so no need for other ways of logging the failure
            }
        }

        public void SetProperty(string property, string value)
        {
        }
    }
}
