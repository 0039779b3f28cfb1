/*
 * Read-only facts about the running app and host: release channel, version as Version and string,
 * OS, bitness, .NET version, help and store URLs, time zone, language, install type and database
 * path.
 */
using System;
using Weldeza.Shared;

namespace Weldeza.Core;

public interface IPlatformInfo
{
    ReleaseChannel ReleaseChannel { get; }
    string HelpUrl { get; }
    Version Version { get; }
    string SemanticVersion { get; }
    string OperatingSystem { get; }
    string ProcessBitness { get; }
    string DotNetVersion { get; }
    string StoreUrl { get; }
    string TimezoneIdentifier { get; }
    string CurrentNativeLanguageCode { get; }
    InstallationType InstallationType { get; }
    string DatabasePath { get; }
}
