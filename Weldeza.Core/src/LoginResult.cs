using Weldeza.Shared;

namespace Weldeza.Core
{
    /// <summary>
    /// How a sign-in ended.
    /// </summary>
    public abstract record LoginResult;

    public sealed record AuthenticatedLoginResult : LoginResult;

    /// <summary>
    /// The account signed in is not the one whose data this installation holds; Email is the
    /// account the browser signed in with. Nothing was saved.
    /// </summary>
    public sealed record MismatchedUserLoginResult(Email Email) : LoginResult;
}
