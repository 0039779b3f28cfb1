using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Threading;
using Weldeza.WPF.Startup;

namespace Weldeza.WPF.ErrorHandling
{
    /// <summary>
    /// Writes every crash to the log before the process ends.
    /// </summary>
    public static class UnhandledExceptionHandler
    {
        public static void InitializeFor(AppDomain appDomain)
            => appDomain.UnhandledException += (_, args) =>
            {
                if (args.ExceptionObject is Exception exception)
                    WpfDependencyContainer.Instance?.Log.Crash(exception);
            };
    }

    /// <summary>
    /// A failing render thread (UCEERR_RENDERTHREADFAILURE, seen after display driver resets) is
    /// logged and survived instead of ending the app.
    /// </summary>
    public static class RenderThreadExceptionHandler
    {
        private const int renderThreadFailure = unchecked((int)0x88980406);

        public static void InitializeFor(Application application)
            => application.DispatcherUnhandledException += (_, args) =>
            {
                if (args.Exception is not COMException { HResult: renderThreadFailure })
                    return;

                WpfDependencyContainer.Instance?.Log.Error(args.Exception);
                args.Handled = true;
            };
    }

    /// <summary>
    /// Title bar buttons can overflow while a window is resized to almost nothing; that layout
    /// error is logged and survived.
    /// </summary>
    public static class TitleBarButtonOverflowExceptionHandler
    {
        public static void InitializeFor(Application application)
            => application.DispatcherUnhandledException += (_, args) =>
            {
                if (args.Exception is not OverflowException || args.Exception.StackTrace?.Contains("TitleBarButton") != true)
                    return;

                WpfDependencyContainer.Instance?.Log.Error(args.Exception);
                args.Handled = true;
            };
    }
}
