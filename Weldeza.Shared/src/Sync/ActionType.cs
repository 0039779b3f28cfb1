/*
 * Kind of change a push action carries: create, update or delete.
 */
namespace Weldeza.Shared.Models.Sync;

public enum ActionType
{
    Create,
    Update,
    Delete
}
