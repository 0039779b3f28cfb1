/*
 * Actions that a goal's Permissions array can grant, either removing or updating the goal.
 */
namespace Weldeza.Shared.Models;

public enum GoalPermission
{
    Remove,
    Update
}
