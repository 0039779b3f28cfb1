/*
 * Theme choice; Default is 0, so an unset value means Default.
 */
namespace Weldeza.Shared.Models.Settings;

public enum UiMode
{
    Default,
    Light,
    Dark
}
