/*
 * Says how an entity creation was triggered: a button, the keyboard or a service.
 */
namespace Weldeza.Shared.Models.Analytics
{
    public enum EntityCreationAction
    {
        ButtonClick,
        Keyboard,
        Service
    }
}
