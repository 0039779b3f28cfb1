/*
 * Names the screen or feature an entity was created from; the values follow declaration order from
 * zero.
 */
namespace Weldeza.Shared.Models.Analytics
{
    public enum EntityCreationOrigin
    {
        Timer,
        EditView,
        PreferencesWindow,
        AutotrackingRuleEditor,
        Pomodoro,
        FavoriteView,
        EditGoalView,
        SetupAssistant
    }
}
