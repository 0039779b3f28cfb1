/*
 * The access states a user can be in, as returned by GetAccessLevel.
 */
namespace Weldeza.Core.Interactors.UserAccess
{
    public enum AccessLevel
    {
        AccessRestricted,
        NotLoggedIn,
        TokenRevoked,
        LoggedIn
    }
}
