/*
 * Fans each analytics call out to a fixed set of providers and defines a provider that reports to
 * Sentry. AnalyticsService keeps the provider list it was built with and forwards user id changes,
 * properties, events and exceptions to each one through SafeForEach. SentryAnalyticsProvider sets
 * the Sentry scope user from the id and records each event as a breadcrumb. It captures an
 * exception only when that exception is a sync failure that was not caused by being offline.
 */
using System;
using System.Collections.Immutable;
using Weldeza.Core.Exceptions;
using Weldeza.Shared.Analytics;
using Weldeza.Shared.Extensions;
using Weldeza.WPF.Extensions;

namespace Weldeza.WPF.Services.Analytics
{
    public class AnalyticsService : IAnalyticsService, IAnalyticsProvider
    {
        private readonly ImmutableList<IAnalyticsProvider> providers;

        public AnalyticsService(params IAnalyticsProvider[] providers)
        {
            // A null params array becomes an empty list, so every call below then reaches no
            // provider.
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

    public sealed class SentryAnalyticsProvider : IAnalyticsProvider
    {
        public void ResetUserId()
        {
            setUser(null);
        }

        public void SetUserId(long id)
        {
            setUser(id);
        }

        /// <summary>
        /// Shared by SetUserId and ResetUserId; a null id means the user is being cleared.
        /// </summary>
        private static void setUser(long? id)
        {
            // On reset the id interpolates as empty, so the breadcrumb reads "Authenticated user "
            // with no number.
            Sentry.SentrySdk.AddBreadcrumb($"Authenticated user {id}", "SetSentryUser");

            var user = new Sentry.SentryUser();
            // With a null id the new user keeps no Id, and assigning it to the scope replaces the
            // previously set user.
            if (id.HasValue)
            {
                user.Id = $"{id}";
            }

            Sentry.SentrySdk.ConfigureScope(scope => scope.User = user);
        }

        public void Track(Exception ex)
        {
            // Returns unless the exception is a SyncFailedException whose inner exception is not
            // an OfflineException; a plain InvalidOperationException or a sync failure wrapping
            // OfflineException is not sent.
            if (!(ex is SyncFailedException syncFailedException) || syncFailedException.InnerException is Networking.Exceptions.OfflineException)
            {
                return;
            }
            Sentry.SentrySdk.CaptureException(syncFailedException);
        }

        /// <summary>
        /// Properties are not forwarded to Sentry.
        /// </summary>
        public void SetProperty(string property, string value)
        { }

        public void Track(IAnalyticsEvent analyticsEvent)
        {
            Sentry.SentrySdk.AddBreadcrumb(
                "Analytics event: " + analyticsEvent.GetName(),
                analyticsEvent.GetName(),
                null,
                analyticsEvent.ToPropertyMap());
        }
    }
}
