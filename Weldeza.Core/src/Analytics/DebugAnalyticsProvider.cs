/*
 * Keeps analytics state in memory. SetUserId stores the id as decimal text, and ResetUserId
 * restores the "N/A" placeholder that the constructor starts with. SetProperty records named
 * values in a dictionary.
 */
using System;
using System.Collections.Generic;
using Weldeza.Shared;
using Weldeza.Shared.Analytics;
using Weldeza.Shared.Analytics.Sync;
using Weldeza.Shared.Extensions;

namespace Weldeza.Core.Analytics
{
    public class DebugAnalyticsProvider : IAnalyticsProvider
    {
        private readonly Dictionary<string, string> properties;

        private string userId;

        public DebugAnalyticsProvider()
        {
            properties = new Dictionary<string, string>();
            userId = "N/A";
        }

        public void Track(IAnalyticsEvent analyticsEvent)
        {
            analyticsEvent.ToPropertyMap().ForEach(kvp => { });
        }

        public void Track(Exception ex)
        {
            var initialType = ex.GetType();
        }

        public void ResetUserId()
            => userId = "N/A";

        public void SetUserId(long id)
            => userId = id.ToString();

        /// <summary>
        /// Uses indexer assignment, so setting a property that already exists replaces its value
        /// instead of throwing.
        /// </summary>
        public void SetProperty(string property, string value)
            => properties[property] = value;
    }
}
