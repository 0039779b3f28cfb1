/*
 * Names where a favorite was created from, numbered from zero in declaration order.
 */
namespace Weldeza.Shared.Models.Analytics
{
    public enum FavoriteCreationOrigin
    {
        AddFavoriteView,
        PinAsFavoriteList,
        PinAsFavoriteCalendar,
        TimerMenu
    }
}
