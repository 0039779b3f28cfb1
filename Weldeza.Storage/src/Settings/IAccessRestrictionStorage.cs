/*
 * Set-and-check pairs for an outdated client, an outdated API and unauthorized access. The
 * unauthorized pair is keyed by API token.
 */
namespace Weldeza.Storage.Settings
{
    public interface IAccessRestrictionStorage
    {
        void SetClientOutdated();
        void SetApiOutdated();
        void SetUnauthorizedAccess(string apiToken);

        bool IsClientOutdated();
        bool IsApiOutdated();
        bool IsUnauthorized(string apiToken);
    }
}
