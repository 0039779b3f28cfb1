/*
 * Pairs a download status with an optional version string and offers named constructors.
 * NoUpdatesAvailable and CheckingForUpdates are single shared instances built through the private
 * constructor with Option.None as the version. InProgress and UpdateAvailable carry the given
 * version, and an available update is reported with the Completed status.
 */
using Weldeza.Shared;

namespace Weldeza.Core.Desktop.UI.Services.AppUpdate
{
    public record UpdateCheckStatus(DownloadStatus DownloadStatus, Option<string> VersionString)
    {
        public static UpdateCheckStatus NoUpdatesAvailable { get; } = new UpdateCheckStatus(DownloadStatus.NoUpdatesAvailable);

        public static UpdateCheckStatus InProgress(string versionString) => new UpdateCheckStatus(DownloadStatus.InProgress, versionString);

        public static UpdateCheckStatus CheckingForUpdates { get; } = new UpdateCheckStatus(DownloadStatus.CheckingForUpdates);

        public static UpdateCheckStatus UpdateAvailable(string versionString) => new UpdateCheckStatus(DownloadStatus.Completed, versionString);

        private UpdateCheckStatus(DownloadStatus downloadStatus) : this(downloadStatus, Option.None) { }
    }
}
