using System;
using System.Threading.Tasks;
using Weldeza.Core.Analytics.Events;
using Weldeza.Networking;
using Weldeza.Shared.Analytics;
using Weldeza.Shared.Logging;

namespace Weldeza.Core.Interactors.UserAccess
{
    /// <summary>
    /// Asks the server to delete the account. A failure is reported and rethrown, so the caller
    /// can tell the user that nothing was deleted.
    /// </summary>
    internal sealed class CloseAccountInteractor : InteractorBase<Task>
    {
        private readonly IWeldezaApi api;
        private readonly IAnalyticsService analyticsService;

        public CloseAccountInteractor(ILog log, IWeldezaApi api, IAnalyticsService analyticsService)
            : base(log)
        {
            this.api = api;
            this.analyticsService = analyticsService;
        }

        protected override async Task ExecuteInteractor()
        {
            try
            {
                await api.User.CloseAccount();
            }
            catch (Exception exception)
            {
                analyticsService.Track(exception);
                analyticsService.Track(new ErrorEvent(exception.GetType().Name));
                throw;
            }
        }
    }
}
