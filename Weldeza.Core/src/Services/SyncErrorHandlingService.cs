using System;
using Weldeza.Core.Sync;
using Weldeza.Shared;

namespace Weldeza.Core.Services
{
    /// <summary>
    /// Hands every error a sync manager reports to the app's error handling: a deprecated client
    /// or API first, then a rejected token, then a missing workspace. Errors none of them handles
    /// are left to the manager's own progress reporting.
    /// </summary>
    public sealed class SyncErrorHandlingService : ISyncErrorHandlingService
    {
        private readonly IErrorHandlingService errorHandlingService;
        private IDisposable errorsSubscription;

        public SyncErrorHandlingService(IErrorHandlingService errorHandlingService)
        {
            Ensure.Argument.IsNotNull(errorHandlingService, nameof(errorHandlingService));

            this.errorHandlingService = errorHandlingService;
        }

        /// <summary>
        /// Only the latest manager is followed; a new one replaces the one before, as happens when
        /// the app rebuilds its services on login and logout.
        /// </summary>
        public void HandleErrorsOf(ISyncManager syncManager)
        {
            Ensure.Argument.IsNotNull(syncManager, nameof(syncManager));

            errorsSubscription?.Dispose();
            errorsSubscription = syncManager.Errors.Subscribe(handleError);
        }

        private void handleError(Exception error)
        {
            _ = errorHandlingService.TryHandleDeprecationError(error)
                || errorHandlingService.TryHandleUnauthorizedError(error)
                || errorHandlingService.TryHandleNoWorkspaceError(error);
        }
    }
}
