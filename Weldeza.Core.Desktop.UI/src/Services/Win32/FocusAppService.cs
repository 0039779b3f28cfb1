/*
 * Checks whether a handler for a custom URI scheme is registered under HKEY_CLASSES_ROOT and
 * points at an executable that exists, and opens that URI only when the check passes.
 * IsAppInstalled reads the scheme's open command from the registry, takes the executable path from
 * it with extractExecutablePath, and tests that the file exists. TryOpenApp uses that result as a
 * gate before handing the URI to Browser.OpenUrl.
 */
using System;
using Microsoft.Win32;
using System.IO;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Logging;

namespace Weldeza.Core.Desktop.UI.Services.Win32
{
    public class FocusAppService : IFocusAppService
    {
        /// <summary>
        /// Relative to HKEY_CLASSES_ROOT; the default, unnamed value of this key holds the command
        /// line run for the scheme.
        /// </summary>
        private const string protocolCommandKeyPath = @"togglfocus\shell\open\command";
        private const string focusUri = "togglfocus://";
        private readonly ILog log;

        public FocusAppService(ILog log)
        {
            this.log = log;
        }

        public bool TryOpenApp()
        {
            if (!IsAppInstalled())
                return false;

            // True only means detection passed and the URI was passed on; whether anything started
            // is not checked here.
            Browser.OpenUrl(focusUri);
            return true;
        }

        public bool IsAppInstalled()
        {
            try
            {
                // OpenSubKey returns null when the key is absent, and GetValue(null) reads the
                // key's default value, so a missing key or value falls through to the empty check
                // as not installed.
                using var protocolCommandKey = Registry.ClassesRoot.OpenSubKey(protocolCommandKeyPath);
                var command = protocolCommandKey?.GetValue(null)?.ToString();
                if (string.IsNullOrEmpty(command))
                    return false;

                var executablePath = extractExecutablePath(command);
                return executablePath != null && File.Exists(executablePath);
            }
            catch (Exception ex)
            {
                // Any exception, including denied registry access, is logged and reported as not
                // installed, so callers never see it.
                log.Warning("Weldeza 2.0 app detection failed: " + ex.Message);
                return false;
            }
        }

        private static string extractExecutablePath(string command)
        {
            // Quoted example: "\"C:\\a b\\x.exe\" %1" has its closing quote at index 13, giving
            // C:\a b\x.exe. A command of just "" or with no closing quote yields null. Unquoted
            // example: "C:\\x.exe %1" is cut at the first space to C:\x.exe, and a command with no
            // space is returned whole.
            command = command.Trim();

            if (command.StartsWith('"'))
            {
                var closingQuote = command.IndexOf('"', 1);
                return closingQuote > 1 ? command.Substring(1, closingQuote - 1) : null;
            }

            var firstSpace = command.IndexOf(' ');
            return firstSpace > 0 ? command.Substring(0, firstSpace) : command;
        }
    }
}
