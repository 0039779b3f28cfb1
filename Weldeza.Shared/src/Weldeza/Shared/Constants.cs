using System;

namespace Weldeza.Shared
{
    public static class Constants
    {
        /// <summary>
        /// How long a skipped or completed setup item stays listed as previously viewed.
        /// </summary>
        public static TimeSpan SetupAssistantItemVisibilityThreshold { get; } = TimeSpan.FromDays(7);

        /// <summary>
        /// Shorter entries cannot be split (see the TimeEntriesShorterThanTenMinutesCannotBeSplit text).
        /// </summary>
        public static TimeSpan MinSplitTimeEntryDuration { get; } = TimeSpan.FromMinutes(10);
    }
}
