using System;
using System.Diagnostics;
using System.Globalization;
using Microsoft.Win32;
using Weldeza.Core;
using Weldeza.Shared;
using Weldeza.Storage.EntityFramework;
using Weldeza.WPF.Startup;

namespace Weldeza.WPF
{
    public class WpfPlatformInfo : IPlatformInfo
    {
        public ReleaseChannel ReleaseChannel { get; private set; }
        public string OperatingSystem { get; } = getOperatingSystemVersion();
        /// <summary>
        /// Describes this process, which can be 32-bit on a 64-bit OS. OperatingSystem reports the
        /// OS bitness separately.
        /// </summary>
        public string ProcessBitness { get; } = Environment.Is64BitProcess ? "(64-bit)" : "(32-bit)";
        public InstallationType InstallationType { get; } = getInstallationType();

        public WpfPlatformInfo(IPathProvider pathProvider)
        {
            ReleaseChannel = ReleaseChannel.Stable;

            normalizeReleaseChannelWithApplicationFolder(pathProvider);
        }

        [Obsolete("See https://code.timetracker.example/windows/issues/1345 for details.")]
        private void normalizeReleaseChannelWithApplicationFolder(IPathProvider pathProvider)
        {
            if (Debugger.IsAttached)
                return;

            var squirrelRoot = pathProvider.SquirrelRoot ?? "";
            var isStableVersion = squirrelRoot.EndsWith("WelviLor");
            var isWrongChannel = ReleaseChannel != ReleaseChannel.Stable;

            if (isStableVersion && isWrongChannel)
                ReleaseChannel = ReleaseChannel.Stable;
        }

        public string HelpUrl => "https://support.timetracker.example/en/articles/desktop-app-for-windows";

        public Version Version => AssemblyInfoReader.Version;

        public string SemanticVersion => AssemblyInfoReader.SemanticVersion;

        public string DotNetVersion => Environment.Version.ToString();

        public string TimezoneIdentifier
        {
            get
            {
                // Converts the Windows id to an IANA id, using the region as a hint; for example
                // "W. Europe Standard Time" with region DE gives "Europe/Berlin". If conversion
                // fails, null is returned.
                TimeZoneInfo.TryConvertWindowsIdToIanaId(TimeZoneInfo.Local.Id, RegionInfo.CurrentRegion.TwoLetterISORegionName, out var result);
                return result;
            }
        }

        public string StoreUrl => "https://www.microsoft.com/store/apps/<STORE_APP_ID>?cid=storebadge&ocid=badge";

        public string CurrentNativeLanguageCode => CultureInfo.CurrentCulture.Name;

        public string DatabasePath
            => WeldezaDatabase.DatabasePath;

        private static string getOperatingSystemVersion()
        {
            int platform = Environment.Is64BitOperatingSystem ? 64 : 32;
            // Gives text such as "Microsoft Windows NT 10.0.19045.0 (64-bit)".
            return $"{Environment.OSVersion.VersionString} ({platform}-bit)";
        }

        private static InstallationType getInstallationType() => InstallationType.Manual;
    }
}
