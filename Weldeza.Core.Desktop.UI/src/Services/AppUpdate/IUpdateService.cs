/*
 * Update states, plus a service that checks for updates, reports status and restarts to apply
 * them.
 */
using System;

namespace Weldeza.Core.Desktop.UI.Services.AppUpdate
{
    public enum DownloadStatus
    {
        NoUpdatesAvailable,
        CheckingForUpdates,
        InProgress,
        Completed
    }

    public interface IUpdateService
    {
        bool IsUpdateCheckEnabled { get; }
        IObservable<UpdateCheckStatus> UpdateStatus{ get; }
        void CheckForUpdates();
        void RestartAndUpdate();
        /// <summary>
        /// Returns an observable; the checks are tied to that sequence rather than started by the
        /// call alone.
        /// </summary>
        IObservable<System.Reactive.Unit> StartPeriodicUpdateChecks();
    }
}
