// Stand-in for NuGet.SemanticVersion as shipped with Squirrel (package not served here).
using System;

namespace NuGet
{
    /// <summary>
    /// A version like "2.1.0" or "2.1.0-beta"; a release sorts after its pre-releases.
    /// </summary>
    public sealed class SemanticVersion : IComparable<SemanticVersion>, IComparable
    {
        private SemanticVersion(Version version, string specialVersion)
        {
            Version = new Version(version.Major, version.Minor, Math.Max(version.Build, 0), Math.Max(version.Revision, 0));
            SpecialVersion = specialVersion;
        }

        public Version Version { get; }

        public string SpecialVersion { get; }

        /// <summary>
        /// Build metadata after "+" is ignored; throws on anything else that is not a version.
        /// </summary>
        public static SemanticVersion Parse(string version)
        {
            var withoutMetadata = version.Split('+')[0].Trim();
            var dash = withoutMetadata.IndexOf('-');
            return dash < 0
                ? new SemanticVersion(Version.Parse(withoutMetadata), "")
                : new SemanticVersion(Version.Parse(withoutMetadata[..dash]), withoutMetadata[(dash + 1)..]);
        }

        public int CompareTo(SemanticVersion other)
        {
            if (other is null)
                return 1;

            var byVersion = Version.CompareTo(other.Version);
            if (byVersion != 0 || SpecialVersion == other.SpecialVersion)
                return byVersion;
            if (SpecialVersion == "")
                return 1;
            if (other.SpecialVersion == "")
                return -1;
            return string.Compare(SpecialVersion, other.SpecialVersion, StringComparison.OrdinalIgnoreCase);
        }

        int IComparable.CompareTo(object obj) => CompareTo(obj as SemanticVersion);

        public static bool operator >(SemanticVersion left, SemanticVersion right) => left is not null && left.CompareTo(right) > 0;

        public static bool operator <(SemanticVersion left, SemanticVersion right) => right > left;

        public override string ToString()
        {
            var core = Version.ToString(Version.Revision > 0 ? 4 : 3);
            return SpecialVersion == "" ? core : $"{core}-{SpecialVersion}";
        }
    }
}
