using System.Threading.Tasks;
using Weldeza.Shared;

namespace Weldeza.Networking.ApiClients
{
    public interface IFeedbackApi
    {
        Task<bool> Send(Email email, UserFeedback feedback);
    }
}
