using Weldeza.Shared;

namespace Weldeza.Core.Desktop.UI.Services.Win32
{
    /// <summary>
    /// The app's entry among the programs Windows starts at sign-in, as the launch-on-startup
    /// preference asks for it.
    /// </summary>
    public interface ILaunchOnStartupService
    {
        bool LaunchOnStartup { get; }
        void SaveLaunchOnStartupRegistry(bool launchOnStartup, IPathProvider pathProvider);
    }

    /// <summary>
    /// The entry kept in the current user's Run key of the registry.
    /// </summary>
    public sealed class RegistryLaunchOnStartupService : ILaunchOnStartupService
    {
        public bool LaunchOnStartup => RegistryService.LaunchOnStartup;

        public void SaveLaunchOnStartupRegistry(bool launchOnStartup, IPathProvider pathProvider)
            => RegistryService.SaveLaunchOnStartupRegistry(launchOnStartup, pathProvider);
    }
}
