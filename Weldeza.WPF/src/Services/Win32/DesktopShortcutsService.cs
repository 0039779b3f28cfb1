using System;
using System.IO;
using System.Linq;
using CommandLineInterface;
using Weldeza.Core.Services;
using Weldeza.Shared;
using Weldeza.Shared.Models.DesktopShortcuts;

namespace Weldeza.WPF.Services.Win32
{
    /// <summary>
    /// Puts a .lnk on the desktop that runs the app with a command-line verb (start, stop or
    /// continue), so a double click acts on the timer.
    /// </summary>
    public sealed class DesktopShortcutsService : IDesktopShortcutsService
    {
        private readonly IPathProvider pathProvider;

        public DesktopShortcutsService(IPathProvider pathProvider)
        {
            this.pathProvider = pathProvider;
        }

        public void CreateShortcut(DesktopShortcut shortcut)
        {
            var (name, options) = describe(shortcut);
            var fileName = string.Concat(name.Split(Path.GetInvalidFileNameChars()));
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), $"{fileName}.lnk");

            dynamic shell = Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell"));
            var link = shell.CreateShortcut(path);
            link.TargetPath = pathProvider.ApplicationExecutablePath;
            link.Arguments = options.ToCommandText();
            link.IconLocation = pathProvider.ApplicationExecutablePath;
            link.Save();
        }

        internal static (string Name, ICliOptions Options) describe(DesktopShortcut shortcut)
            => shortcut.Type switch
            {
                DesktopShortcutType.EmptyTimeEntry => ("Weldeza - Start", new StartOptions()),
                DesktopShortcutType.StopTimeEntry => ("Weldeza - Stop", new StopOptions()),
                DesktopShortcutType.ContinueLatestTimeEntry => ("Weldeza - Continue", new ContinueOptions()),
                _ => ($"Weldeza - {shortcut.TimeEntry.Description}", new StartOptions
                {
                    Description = shortcut.TimeEntry.Description,
                    Project = shortcut.TimeEntry.ProjectName,
                    Task = shortcut.TimeEntry.TaskName,
                    Client = shortcut.TimeEntry.ClientName,
                    Workspace = shortcut.TimeEntry.Workspace,
                    Organization = shortcut.TimeEntry.Organization,
                    IndividualTags = shortcut.TimeEntry.TagNames?.Any() == true ? shortcut.TimeEntry.TagNames.ToList() : null,
                    Billable = shortcut.TimeEntry.IsBillable
                })
            };
    }
}
