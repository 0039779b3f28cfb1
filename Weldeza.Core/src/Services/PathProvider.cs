/*
 * Works out the app's file locations once, when constructed. When the folder above the running
 * executable holds update.exe and a file with the same name as the executable, that upper file is
 * treated as the application executable; otherwise the running process itself is. The per-install
 * data folder sits under the user's local application data and is named by a SHA-256 hash of that
 * executable path, so each install location gets its own database, logs and sounds folders.
 */
using System.IO;
using Weldeza.Shared;
using Weldeza.Shared.Extensions;
using System;

namespace Weldeza.Core.Services
{
    public class PathProvider : IPathProvider
    {
        public string FullExecutablePath { get; }
        public string ExecutableFileName { get; }
        public string CurrentDirectoryPath { get; }
        public string SquirrelBasedExecutablePath { get; }
        public string SquirrelRoot { get; }
        public string ApplicationExecutablePath { get; }
        public string LocalAppDataDirectory { get; }
        public string DatabasePath { get; }
        public string LogsDirectory { get; }
        public string SoundsDirectory { get; }

        public PathProvider()
        {
            FullExecutablePath = Environment.ProcessPath;
            ExecutableFileName = Path.GetFileName(FullExecutablePath)!;
            CurrentDirectoryPath = Path.GetDirectoryName(FullExecutablePath)!;
            // Null when the parent folder lacks update.exe or the matching executable;
            // SquirrelRoot is then null as well.
            SquirrelBasedExecutablePath = getSquirrelExecutablePath(FullExecutablePath, ExecutableFileName);
            SquirrelRoot = Path.GetDirectoryName(SquirrelBasedExecutablePath);
            ApplicationExecutablePath = SquirrelBasedExecutablePath ?? FullExecutablePath;
            LocalAppDataDirectory = getLocalAppDataDirectory(ApplicationExecutablePath);
            DatabasePath = getDatabasePath(LocalAppDataDirectory);
            LogsDirectory = getLogsDirectory(LocalAppDataDirectory);
            SoundsDirectory = getSoundsDirectory(LocalAppDataDirectory);
        }

        private static string? getSquirrelExecutablePath(string fullExecutablePath, string executableFileName)
        {
            var currentExecutableDirectory = Path.GetDirectoryName(fullExecutablePath)!;
            // GetFullPath resolves the ".." segment so the later directory lookup returns the real
            // parent folder.
            var parentUpdateFile = Path.GetFullPath(Path.Combine(currentExecutableDirectory, "..", "update.exe"));

            if (!File.Exists(parentUpdateFile))
                return null;

            var dirOfParentUpdateFile = Path.GetDirectoryName(parentUpdateFile);
            if (dirOfParentUpdateFile == null)
                return null;

            var parentExecutablePath = Path.Combine(dirOfParentUpdateFile, executableFileName);

            return File.Exists(parentExecutablePath) ? parentExecutablePath : null;
        }

        private static string getLocalAppDataDirectory(string currentDirectoryPath)
        {
            // The whole argument is hashed; the constructor passes the application executable path
            // here.
            var dirHash = currentDirectoryPath.ToSha256();
            var localAppDataRoot = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            return Path.Combine(localAppDataRoot, "Weldeza Track", dirHash);
        }

        private static string getDatabasePath(string localAppDataDirectory)
            => Path.Combine(localAppDataDirectory, "database.sqlite");

        private static string getLogsDirectory(string localAppDataDirectory)
            => Path.Combine(localAppDataDirectory, "logs");

        private static string getSoundsDirectory(string localAppDataDirectory)
            => Path.Combine(localAppDataDirectory, "sounds");
    }
}
