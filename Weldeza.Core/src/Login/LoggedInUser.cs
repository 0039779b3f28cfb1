using Weldeza.Networking;

namespace Weldeza.Core.Login
{
    /// <summary>
    /// Announced on sign-in: the API that acts for the signed-in user.
    /// </summary>
    public sealed record LoggedInUser(IWeldezaApi Api);
}
