/*
 * Turns selected analytics events into PostHog events and hands them to an analytics interactor
 * for sending. Only events whose exact runtime type is in the whitelist pass. Each passing event
 * is stamped with the current user id and time, given a fixed event name from a type switch, and
 * has some property names renamed through a second switch. The user id is state kept between
 * calls: SetUserId must run before Track for events to carry an id, and after ResetUserId they
 * carry null. Exceptions and properties are accepted but ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Weldeza.Core.Analytics.Events;
using Weldeza.Core.Exceptions;
using Weldeza.Core.Interactors;
using Weldeza.Shared.Analytics;
using Weldeza.Shared.Analytics.PostHog;
using Weldeza.Shared.Extensions;

namespace Weldeza.Core.Analytics
{
    internal sealed class PosthogAnalyticsProvider : IAnalyticsProvider
    {
        private readonly ITimeService timeService;
        /// <summary>
        /// Resolved on every send rather than once at construction.
        /// </summary>
        private readonly Func<IInteractorFactory> interactorFactoryProvider;
        /// <summary>
        /// Matched against GetType(), so only these exact types pass; a subclass of a listed type
        /// is filtered out. A new event type needs an entry here and a name in
        /// getDefaultNameOrOverride.
        /// </summary>
        private readonly HashSet<Type> whitelistedEvents;
        /// <summary>
        /// Null until SetUserId runs and again after ResetUserId; events tracked while null carry
        /// no user id.
        /// </summary>
        private long? userId;

        public PosthogAnalyticsProvider(Func<IInteractorFactory> interactorFactoryProvider, ITimeService timeService)
        {
            this.timeService = timeService;
            this.interactorFactoryProvider = interactorFactoryProvider;

            this.whitelistedEvents = new HashSet<Type>()
            {
                typeof(DeleteTimeEntryEvent),
                typeof(ClientCreatedEvent),
                typeof(ProjectCreatedEvent),
                typeof(SplitTimeEntryEvent),
                typeof(ScreenVisitedEvent),
                typeof(KeyboardShortcutEvent),
                typeof(ExternalLinkFollowedEvent),
                typeof(ManualForceSyncTriggeredEvent),
                typeof(LogOutEvent),
                typeof(ExportCompletedEvent),
                typeof(FavoriteCreatedEvent),
                typeof(DesktopShortcutCreated),
                typeof(ForceStopSync),
                typeof(LogInEvent),
                typeof(ImportCompletedEvent),
                typeof(CommandLineInterfaceEvent),
                typeof(TimeEntrySuggestionDismissedEvent),
                typeof(TimeEntrySuggestionAcceptedEvent),
                typeof(GoalCreatedEvent),
                typeof(GoalRemovedEvent),
                typeof(AutoTrackerStartFlowEvent),
                typeof(AutoTrackerToggledEvent),
                typeof(AutoTrackerRuleCreatedEvent),
                typeof(AutoTrackerRuleDeletedEvent),
                typeof(AutoTrackerRuleTriggeredEvent),
                typeof(ProjectPinToggledEvent),
                typeof(WelcomeOnboardingStartedEvent),
                typeof(WelcomeOnboardingCancelledEvent),
                typeof(WelcomeOnboardingFinishedEvent),
                typeof(WelcomeOnboardingTimeTrackingIntentEvent),
                typeof(SettingsSnapshotEvent),
                typeof(SetupAssistantItemSelectedEvent),
                typeof(SetupAssistantItemCompletedEvent),
                typeof(Weldeza20NudgeShownEvent),
                typeof(Weldeza20NudgeDetailsViewedEvent),
                typeof(Weldeza20NudgeDismissedEvent),
                typeof(Weldeza20NudgeLinkOpenedEvent),
            };
        }

        public void SetUserId(long id)
            => userId = id;

        public void ResetUserId()
            => userId = null;

        public void Track(IAnalyticsEvent analyticsEvent)
        {
            if (eventShouldNotBeTracked(analyticsEvent))
                return;
            
            // The property map is built with overridePropertyNames as the renaming callback, and
            // the timestamp comes from the time service at the moment of tracking.
            var postHogEvent = new PostHogEvent(
                userId,
                getDefaultNameOrOverride(analyticsEvent),
                timeService.CurrentDateTime,
                analyticsEvent.ToPropertyMap(overridePropertyNames)
            );

            sendEvent(postHogEvent);
        }

        private bool eventShouldNotBeTracked(IAnalyticsEvent analyticsEvent)
        {
            // A HashSet lookup on the runtime type; calling GetType on a null event throws here,
            // before any event is built.
            return !whitelistedEvents.Contains(analyticsEvent.GetType());
        }

        /// <summary>
        /// Exceptions are not sent to PostHog.
        /// </summary>
        public void Track(Exception ex)
        {
        }

        /// <summary>
        /// Properties are not sent to PostHog.
        /// </summary>
        public void SetProperty(string property, string value)
        {
        }

        private void sendEvent(PostHogEvent postHogEvent)
        {
            // Asks the factory for a new interactor on each event and executes the send at once.
            interactorFactoryProvider().Analytics
                .SendPostHogMessage(postHogEvent)
                .Execute();
        }

        /// <summary>
        /// Renames only the listed properties of the listed event types; for example a
        /// ProjectPinToggledEvent property "IsPinned" becomes "pin", while the same name on any
        /// other event, or any other property, is returned unchanged.
        /// </summary>
        private static string overridePropertyNames(string propertyName, IAnalyticsEvent analyticsEvent) =>
            analyticsEvent switch
            {
                GoalCreatedEvent _ when propertyName == "Source" => "source",
                GoalRemovedEvent _ when propertyName == "Source" => "source",
                AutoTrackerStartFlowEvent _ when propertyName == "Origin" => "origin",
                AutoTrackerToggledEvent _ when propertyName == "Enabled" => "enabled",
                ProjectPinToggledEvent _ when propertyName == "IsPinned" => "pin",
                SetupAssistantItemSelectedEvent _ when propertyName == nameof(SetupAssistantItemSelectedEvent.Type) => "navigator_item",
                SetupAssistantItemCompletedEvent _ when propertyName == nameof(SetupAssistantItemCompletedEvent.Type) => "navigator_item",
                Weldeza20NudgeDismissedEvent _ when propertyName == nameof(Weldeza20NudgeDismissedEvent.Slide) => "slide",
                Weldeza20NudgeLinkOpenedEvent _ when propertyName == nameof(Weldeza20NudgeLinkOpenedEvent.Link) => "link",
                _ => propertyName
            };

       /// <summary>
       /// Type patterns are tried in order and the first match wins; for example a GoalCreatedEvent
       /// becomes "track_ttgoal:created". Each whitelisted type has its own arm. Any other non-null
       /// event falls back to GetName() in snake case.
       /// </summary>
       private static string getDefaultNameOrOverride(IAnalyticsEvent analyticsEvent) =>
            analyticsEvent switch
            {
                GoalCreatedEvent _ => $"track_ttgoal:created",
                GoalRemovedEvent _ => $"track_ttgoal:removed",
                DeleteTimeEntryEvent _ => $"track_time_entry:deleted",
                ClientCreatedEvent _ => $"track_client:created",
                ProjectCreatedEvent _ => $"track_project:created",
                SplitTimeEntryEvent _ => $"track_windows_time_entry:split",
                LogInEvent _ => $"track_windows_user:login",
                LogOutEvent _ => $"track_windows_user:logout",
                ManualForceSyncTriggeredEvent _ => $"track_windows_sync:manual_force",
                ForceStopSync _ => $"track_windows_sync:force_stop",
                ScreenVisitedEvent _ => $"track_windows:screen_visited",
                ExternalLinkFollowedEvent _ => $"track_windows:external_link_followed",
                FavoriteCreatedEvent _ => $"track_windows_favorite:created",
                DesktopShortcutCreated _ => $"track_windows_shortcut:created_desktop",
                KeyboardShortcutEvent _ => $"track_windows_shortcut:keyboard",
                ExportCompletedEvent _ => $"track_windows_export:completed",
                ImportCompletedEvent _ => $"track_windows_import:completed",
                CommandLineInterfaceEvent _ => $"track_windows_cli:helper_used",
                TimeEntrySuggestionDismissedEvent _ => $"track_windows_time_entry_suggestion:dismissed",
                TimeEntrySuggestionAcceptedEvent _ => $"track_windows_time_entry_suggestion:accepted",
                AutoTrackerStartFlowEvent _ => $"track_desktop_autotracker:startflow",
                AutoTrackerToggledEvent _ => $"track_windows_autotracker:toggled",
                AutoTrackerRuleCreatedEvent _ => $"track_windows_autotracker_rule:created",
                AutoTrackerRuleDeletedEvent _ => $"track_windows_autotracker_rule:deleted",
                AutoTrackerRuleTriggeredEvent _ => $"track_windows_autotracker_rule:triggered",
                ProjectPinToggledEvent _ => $"track_windows_projects:pinned",
                WelcomeOnboardingStartedEvent _ => $"track_windows_onboarding:started",
                WelcomeOnboardingCancelledEvent _ => $"track_windows_onboarding:cancelled",
                WelcomeOnboardingFinishedEvent _ => $"track_windows_onboarding:finished",
                WelcomeOnboardingTimeTrackingIntentEvent _ => $"track_windows_onboarding:tracking_intent",
                SetupAssistantItemSelectedEvent _ => $"track_windows_navigator:selected",
                SetupAssistantItemCompletedEvent _ => $"track_windows_navigator:completed",
                SettingsSnapshotEvent _ => $"track_windows_settings:snapshot",
                Weldeza20NudgeShownEvent _ => $"track_windows_weldeza20_nudge:shown",
                Weldeza20NudgeDetailsViewedEvent _ => $"track_windows_weldeza20_nudge:details_viewed",
                Weldeza20NudgeDismissedEvent _ => $"track_windows_weldeza20_nudge:dismissed",
                Weldeza20NudgeLinkOpenedEvent _ => $"track_windows_weldeza20_nudge:link_opened",
                { } => analyticsEvent.GetName().ToSnakeCase()
            };
    }
}
