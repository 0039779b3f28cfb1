/*
 * Saves and reads the API token, saves the user and default workspace ids, checks for stored user
 * data and clears everything.
 */
namespace Weldeza.Core.Services
{
    public interface IPrivateSharedStorageService
    {
        void SaveApiToken(string apiToken);
        void SaveUserId(long userId);
        void SaveDefaultWorkspaceId(long workspaceId);
        void ClearAll();
        bool HasUserDataStored();
        string GetApiToken();
    }
}
