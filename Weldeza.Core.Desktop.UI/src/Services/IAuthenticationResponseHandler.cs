/*
 * Handles an authentication reply from its code and the incoming state value.
 */
using System.Threading.Tasks;

namespace Weldeza.Core.Desktop.UI.Services
{
    public interface IAuthenticationResponseHandler
    {
        Task HandleAuthenticationResponse(string code, string incomingState);
    }
}
