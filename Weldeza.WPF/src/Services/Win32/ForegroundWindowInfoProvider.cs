using System;
using System.Diagnostics;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Weldeza.Core.Services;

namespace Weldeza.WPF.Services.Win32
{
    /// <summary>
    /// The window in front: its title and the executable of its process. Changes (another window,
    /// or a new title in the same window) are found by looking once a second.
    /// </summary>
    public sealed class ForegroundWindowInfoProvider : IForegroundWindowInfoProvider
    {
        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetWindowText(IntPtr handle, StringBuilder text, int maxCount);

        [DllImport("user32.dll")]
        private static extern uint GetWindowThreadProcessId(IntPtr handle, out uint processId);

        public IObservable<WindowInfo> ForegroundWindowChanged { get; }

        public ForegroundWindowInfoProvider(IScheduler scheduler)
        {
            ForegroundWindowChanged = Observable.Interval(TimeSpan.FromSeconds(1), scheduler)
                .Select(_ => GetForegroundWindowInfo())
                .DistinctUntilChanged()
                .Publish()
                .RefCount();
        }

        public WindowInfo GetForegroundWindowInfo()
        {
            var handle = GetForegroundWindow();
            if (handle == IntPtr.Zero)
                return failed(ForegroundWindowInfoError.WindowHandle);

            GetWindowThreadProcessId(handle, out var processId);
            if (processId == 0)
                return failed(ForegroundWindowInfoError.ProcessId);

            var title = new StringBuilder(512);
            GetWindowText(handle, title, title.Capacity);
            try
            {
                using var process = Process.GetProcessById((int)processId);
                return new WindowInfo(process.MainModule?.FileName, title.ToString(), null);
            }
            catch (Exception exception)
            {
                return new WindowInfo(null, title.ToString(), exception);
            }
        }

        private static WindowInfo failed(ForegroundWindowInfoError error)
            => new(null, null, new InvalidOperationException($"The foreground window gave no {error}."));
    }
}
