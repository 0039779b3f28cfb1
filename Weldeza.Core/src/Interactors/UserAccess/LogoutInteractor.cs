using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Weldeza.Core.Analytics;
using Weldeza.Core.Analytics.Events;
using Weldeza.Core.Login;
using Weldeza.Core.Services;
using Weldeza.Core.Sync;
using Weldeza.Networking.ApiClients;
using Weldeza.Networking.ApiClients.Interfaces;
using Weldeza.Shared.Analytics;
using Weldeza.Shared.Logging;
using Weldeza.Storage.Queries;

namespace Weldeza.Core.Interactors.UserAccess
{
    /// <summary>
    /// Ends the session on both sides: sync stops, the server forgets the tokens, the local data
    /// of the user is deleted and the access manager announces the logout.
    /// </summary>
    internal sealed class LogoutInteractor : InteractorBase<Task>
    {
        private readonly ILog log;
        private readonly ISyncManager syncManager;
        private readonly IWebSocketApi webSocketApi;
        private readonly IUserApi userApi;
        private readonly IDatabaseQueryFactory databaseQueryFactory;
        private readonly INotificationService notificationService;
        private readonly IAnalyticsService analyticsService;
        private readonly IUserAccessManager userAccessManager;
        private readonly LogoutSource source;
        private readonly bool forceLogout;

        public LogoutInteractor(
            ILog log,
            ISyncManager syncManager,
            IWebSocketApi webSocketApi,
            IUserApi userApi,
            IDatabaseQueryFactory databaseQueryFactory,
            INotificationService notificationService,
            IAnalyticsService analyticsService,
            IUserAccessManager userAccessManager,
            LogoutSource source,
            bool forceLogout)
            : base(log)
        {
            this.log = log;
            this.syncManager = syncManager;
            this.webSocketApi = webSocketApi;
            this.userApi = userApi;
            this.databaseQueryFactory = databaseQueryFactory;
            this.notificationService = notificationService;
            this.analyticsService = analyticsService;
            this.userAccessManager = userAccessManager;
            this.source = source;
            this.forceLogout = forceLogout;
        }

        protected override async Task ExecuteInteractor()
        {
            // A forced logout drops a running sync at once; otherwise the running job may finish
            // so nothing it already sent is left half processed.
            if (forceLogout)
                await syncManager.ForceStopSync();
            else
                await syncManager.Freeze();

            await webSocketApi.Disconnect();

            try
            {
                await userApi.Logout();
            }
            catch (Exception exception)
            {
                // The local session ends even when the server cannot be told.
                log.Error(exception);
                analyticsService.Track(exception);
            }

            await databaseQueryFactory.DeleteLocalUserData().Execute();
            await notificationService.UnscheduleAllNotifications();

            analyticsService.Track(new LogOutEvent(source));
            userAccessManager.OnUserLoggedOut();
        }
    }
}
