namespace Weldeza.Shared
{
    /// <summary>
    /// Where the application, its data, logs and sounds live on disk.
    /// </summary>
    public interface IPathProvider
    {
        string FullExecutablePath { get; }
        string ExecutableFileName { get; }
        string CurrentDirectoryPath { get; }
        string SquirrelBasedExecutablePath { get; }
        string SquirrelRoot { get; }
        string ApplicationExecutablePath { get; }
        string LocalAppDataDirectory { get; }
        string DatabasePath { get; }
        string LogsDirectory { get; }
        string SoundsDirectory { get; }
    }
}
