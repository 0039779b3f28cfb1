/*
 * Reports a login with the user's email and the authentication method used.
 */
using Weldeza.Core.Analytics;
using Weldeza.Shared;

namespace Weldeza.Core.Services
{
    public interface ILoginAnalyticsWithStorage
    {
        void ReportLogin(Email email, AuthenticationMethod method);
    }
}
