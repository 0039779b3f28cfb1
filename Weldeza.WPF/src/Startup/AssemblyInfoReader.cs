using System;
using System.Diagnostics;
using System.Reflection;

namespace Weldeza.WPF.Startup
{
    public static class AssemblyInfoReader
    {
        public static Version Version
        {
            get
            {
                var versionInfo = getFileVersionInfo();
                return new Version(versionInfo.ProductMajorPart, versionInfo.ProductMinorPart, versionInfo.ProductBuildPart);
            }
        }

        public static string SemanticVersion
            => getFileVersionInfo().ProductVersion;

        private static FileVersionInfo getFileVersionInfo()
            => FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
    }
}
