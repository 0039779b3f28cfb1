/*
 * Forwards selected analytics events to PostHog. Track drops any event whose exact runtime type is
 * not in the whitelist. It then builds a PostHogEvent from the stored user ID, a mapped event
 * name, the current time and a property map with some names renamed. The event is sent through the
 * Analytics interactor. SetUserId and ResetUserId only change the stored ID, so they affect events
 * tracked after the call.
 */
using System;
using System.Collections.Generic;
using Weldeza.Core.Analytics.Events;
using Weldeza.Core.Interactors;
using Weldeza.Shared.Analytics;
using Weldeza.Shared.Analytics.PostHog;

namespace Weldeza.Core.Analytics
{
    internal sealed class PosthogAnalyticsProvider : IAnalyticsProvider
    {
        private readonly ITimeService timeService;
        /// <summary>
        /// The factory delegate is called again on every send rather than once in the constructor.
        /// </summary>
        private readonly Func<IInteractorFactory> interactorFactoryProvider;
        private readonly HashSet<Type> whitelistedEvents;
        /// <summary>
        /// Null until SetUserId runs and again after ResetUserId. Events tracked then carry a null
        /// user ID.
        /// </summary>
        private long? userId;

        public PosthogAnalyticsProvider(Func<IInteractorFactory> interactorFactoryProvider, ITimeService timeService)
        {
            this.timeService = timeService;
            this.interactorFactoryProvider = interactorFactoryProvider;
            // Lists the 25 allowed types. The lookup uses exact types, so a subclass of a listed
            // event is not tracked unless it is listed itself.
            whitelistedEvents = new HashSet<Type>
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
            };
        }

        public void SetUserId(long id)
        {
            userId = id;
        }

        public void ResetUserId()
        {
            userId = null;
        }

        public void Track(IAnalyticsEvent analyticsEvent)
        {
            if (eventShouldNotBeTracked(analyticsEvent)) return;

            // The timestamp comes from ITimeService at tracking time. Property names go through
            // overridePropertyNames while the property map is built.
            var posthogEvent = new PostHogEvent(userId, getDefaultNameOrOverride(analyticsEvent),
                timeService.CurrentDateTime, analyticsEvent.ToPropertyMap(overridePropertyNames));

            sendEvent(posthogEvent);
        }

        private bool eventShouldNotBeTracked(IAnalyticsEvent analyticsEvent)
            => !whitelistedEvents.Contains(analyticsEvent.GetType());

        public void Track(Exception ex)
        {
        }

        public void SetProperty(string property, string value)
        {
        }

        private void sendEvent(Weldeza.Shared.Analytics.PostHog.PostHogEvent postHogEvent)
        {
            // Resolves a new interactor factory and runs SendPostHogMessage for this single event.
            interactorFactoryProvider().Analytics.SendPostHogMessage(postHogEvent).Execute();
        }

        /// <summary>
        /// Renames a few properties to lower case for the events listed. nameof only yields the
        /// string "Source", so a GoalRemovedEvent property named Source also becomes "source". For
        /// example, Origin on AutoTrackerStartFlowEvent becomes "origin", while any other property
        /// keeps its own name.
        /// </summary>
        private static string overridePropertyNames(string propertyName, IAnalyticsEvent analyticsEvent)
            => analyticsEvent switch
            {
                GoalCreatedEvent or GoalRemovedEvent
                    when propertyName == nameof(GoalCreatedEvent.Source) => "source",
                AutoTrackerStartFlowEvent
                    when propertyName == nameof(AutoTrackerStartFlowEvent.Origin) => "origin",
                AutoTrackerToggledEvent
                    when propertyName == nameof(AutoTrackerToggledEvent.Enabled) => "enabled",
                _ => propertyName,
            };

        /// <summary>
        /// Gives each listed type a fixed PostHog event name, for example SplitTimeEntryEvent
        /// becomes "track_windows_time_entry:split". Type patterns also match subclasses, and the
        /// first matching arm wins. A type with no arm falls back to the event's GetName.
        /// </summary>
        private static string getDefaultNameOrOverride(IAnalyticsEvent analyticsEvent)
            => analyticsEvent switch
            {
                GoalCreatedEvent => "track_windows_goal:created",
                GoalRemovedEvent => "track_windows_goal:removed",
                DeleteTimeEntryEvent => "track_time_entry:deleted",
                ClientCreatedEvent => "track_client:created",
                ProjectCreatedEvent => "track_project:created",
                SplitTimeEntryEvent => "track_windows_time_entry:split",
                LogInEvent => "track_windows_user:login",
                LogOutEvent => "track_windows_user:logout",
                ManualForceSyncTriggeredEvent => "track_windows_sync:manual_force",
                ForceStopSync => "track_windows_sync:force_stop",
                ScreenVisitedEvent => "track_windows:screen_visited",
                ExternalLinkFollowedEvent => "track_windows:external_link_followed",
                FavoriteCreatedEvent => "track_windows_favorite:created",
                DesktopShortcutCreated => "track_windows_shortcut:created_desktop",
                KeyboardShortcutEvent => "track_windows_shortcut:keyboard",
                ExportCompletedEvent => "track_windows_export:completed",
                ImportCompletedEvent => "track_windows_import:completed",
                CommandLineInterfaceEvent => "track_windows_cli:helper_used",
                TimeEntrySuggestionDismissedEvent => "track_windows_time_entry_suggestion:dismissed",
                TimeEntrySuggestionAcceptedEvent => "track_windows_time_entry_suggestion:accepted",
                AutoTrackerStartFlowEvent => "track_windows_autotracker:startflow",
                AutoTrackerToggledEvent => "track_windows_autotracker:toggled",
                AutoTrackerRuleCreatedEvent => "track_windows_autotracker_rule:created",
                AutoTrackerRuleDeletedEvent => "track_windows_autotracker_rule:deleted",
                AutoTrackerRuleTriggeredEvent => "track_windows_autotracker_rule:triggered",
                _ => analyticsEvent.GetName(),
            };
    }
}
