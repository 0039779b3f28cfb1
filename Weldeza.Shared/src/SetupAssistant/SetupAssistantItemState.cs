/*
 * Records a setup item's status with an optional timestamp, where Status defaults to Pending and
 * Timestamp to null. Pending, Active and Irrelevant build a new timestamp-free instance on each
 * access, and these still compare equal by record value.
 */
using System;

namespace Weldeza.Shared.Models.SetupAssistant
{
    public record SetupAssistantItemState(
        SetupAssistantItemStatus Status = SetupAssistantItemStatus.Pending,
        DateTime? Timestamp = null)
    {
        public static SetupAssistantItemState Pending
            => new SetupAssistantItemState(SetupAssistantItemStatus.Pending);

        public static SetupAssistantItemState Active
            => new SetupAssistantItemState(SetupAssistantItemStatus.Active);

        public static SetupAssistantItemState Irrelevant
            => new SetupAssistantItemState(SetupAssistantItemStatus.Irrelevant);

        /// <summary>
        /// Only Skipped and Completed carry a time.
        /// </summary>
        public static SetupAssistantItemState Skipped(DateTime timestamp)
            => new SetupAssistantItemState(SetupAssistantItemStatus.Skipped, timestamp);

        public static SetupAssistantItemState Completed(DateTime timestamp)
            => new SetupAssistantItemState(SetupAssistantItemStatus.Completed, timestamp);
    }
}
