/*
 * Tracks a status and an optional timestamp for each setup assistant item and round-trips them
 * through one stored string. Entries are separated by semicolons and fields by pipes, as
 * type|status or type|status|timestamp, with the timestamp in round-trip format. Callers update
 * items through SetState, MarkSkipped and MarkCompleted, read them with GetState, and use
 * HasActionableItems to decide whether anything still needs showing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Weldeza.Shared.Models.SetupAssistant;

namespace Weldeza.Shared.Models.Settings
{
    public record SetupItemsStateSettings
    {
        /// <summary>
        /// Empty text yields no states, so HasAnyState is false.
        /// </summary>
        public static SetupItemsStateSettings Initial => new("");

        public bool HasAnyState => itemStates.Count > 0;

        /// <summary>
        /// Holds at most one state per item type; later writes replace earlier ones.
        /// </summary>
        private readonly Dictionary<SetupAssistantItemType, SetupAssistantItemState> itemStates = new();

        private SetupItemsStateSettings() { }

        public SetupItemsStateSettings(string storedValue)
        {
            if (string.IsNullOrWhiteSpace(storedValue))
                return;
            
            var entries = storedValue.Split(';');
            foreach (var entry in entries)
            {
                var parts = entry.Split('|');
                
                // A bad entry is skipped without failing the whole parse; an empty entry from a
                // trailing semicolon has one part and is dropped, as is one with four parts.
                if (parts.Length < 2 || parts.Length > 3)
                    continue;

                if (!Enum.TryParse(parts[0], out SetupAssistantItemType itemType))
                    continue;

                if (!Enum.TryParse(parts[1], out SetupAssistantItemStatus status))
                    continue;
                
                DateTime? timestamp = null;
                // An unparsable timestamp still keeps the entry, only without a time.
                if (parts.Length == 3 && DateTime.TryParse(parts[2], null, DateTimeStyles.RoundtripKind, out var ts))
                {
                    timestamp = ts;
                }

                // A repeated item type overwrites the earlier entry, so the last one in the string
                // wins.
                itemStates[itemType] = new SetupAssistantItemState(status, timestamp);
            }
        }

        public override string ToString()
            => string.Join(";", itemStates.Select(kvp => kvp.Value.Timestamp is DateTime ts
                ? $"{kvp.Key}|{kvp.Value.Status}|{ts:o}"
                : $"{kvp.Key}|{kvp.Value.Status}"));

        public void SetState(SetupAssistantItemType key, SetupAssistantItemState state)
            => itemStates[key] = state;

        public SetupAssistantItemState GetState(SetupAssistantItemType key)
            => itemStates.TryGetValue(key, out var status) ? status : null;
        
        public void MarkSkipped(SetupAssistantItemType key, DateTime timestamp) 
            => itemStates[key] = SetupAssistantItemState.Skipped(timestamp);
        
        public void MarkCompleted(SetupAssistantItemType key, DateTime timestamp)
            => itemStates[key] = SetupAssistantItemState.Completed(timestamp);
        
        /// <summary>
        /// Pending or Active returns true at once; Skipped or Completed counts only if it has a
        /// timestamp and less than the visibility threshold has passed since it, otherwise the loop
        /// moves on.
        /// </summary>
        public bool HasActionableItems(DateTime now)
        {
            foreach (var state in itemStates.Values)
            {
                // New or Forgotten Permission
                if (state.Status is SetupAssistantItemStatus.Pending or SetupAssistantItemStatus.Active)
                    return true;

                // Completed and Skipped items withing threshold.
                if (state.Status is SetupAssistantItemStatus.Skipped or SetupAssistantItemStatus.Completed 
                    && state.Timestamp is {} timestamp
                    && now - timestamp < Constants.SetupAssistantItemVisibilityThreshold)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
