using System.Diagnostics;

namespace Weldeza.Shared.Extensions;

public static class Browser
{
    public static void OpenUrl(this string url)
    {
        try
        {
            // UseShellExecute must be true so the address opens with its default handler rather
            // than as an executable.
            var processInfo = new ProcessStartInfo
            {
                FileName = url,
                UseShellExecute = true,
                CreateNoWindow = true
            };

            Process.Start(processInfo);
        }
        catch
        {
            // Catch any exceptions that may occur if the default browser fails to open
        }
    }
}
