/*
 * Pairs a PostHog event with the long id of its database record; as a record, equality compares
 * both values.
 */
using Weldeza.Shared.Analytics.PostHog;

namespace Weldeza.Shared.Models.Analytics;

public record UnsentPostHogMessage(long DatabaseId, PostHogEvent Event);
