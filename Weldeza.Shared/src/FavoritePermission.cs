/*
 * Actions that a favorite's Permissions array can grant; Remove is the only member.
 */
namespace Weldeza.Shared.Models
{
    public enum FavoritePermission
    {
        Remove
    }
}
