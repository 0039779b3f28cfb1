using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using Weldeza.Core.Services;
using Weldeza.WPF.Extensions;

namespace Weldeza.WPF.Services
{
    /// <summary>
    /// Tells when Windows ends the session (log off or shut down). While the running entry is being
    /// stopped, Windows is told why the app holds the shutdown back.
    /// </summary>
    public sealed class ShutdownDetectionService : IShutdownDetectionService
    {
        private static readonly TimeSpan waitForStop = TimeSpan.FromSeconds(3);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern bool ShutdownBlockReasonCreate(IntPtr handle, string reason);

        [DllImport("user32.dll")]
        private static extern bool ShutdownBlockReasonDestroy(IntPtr handle);

        public IObservable<Unit> ShutdownEvents { get; } = Application.Current.ObserveSessionEnding();

        /// <summary>
        /// Runs inside the session-ending event, which Windows waits for; the stop started before
        /// runs on background threads meanwhile.
        /// </summary>
        public void WaitWithShutdownUntilTimeEntryIsStopped()
        {
            var handle = WindowMessages.Handle;
            ShutdownBlockReasonCreate(handle, "Stopping the running time entry");
            Thread.Sleep(waitForStop);
            ShutdownBlockReasonDestroy(handle);
        }
    }
}
