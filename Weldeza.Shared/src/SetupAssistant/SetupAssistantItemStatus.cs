/*
 * State of one setup assistant item, from Pending through to Completed or Irrelevant.
 */
namespace Weldeza.Shared.Models.SetupAssistant;

public enum SetupAssistantItemStatus
{
    Pending,
    Active,
    Skipped,
    Completed,
    Irrelevant
}
