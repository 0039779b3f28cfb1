/*
 * Decides whether a full sync may start, using the latest service level pushed by the provider and
 * a cooldown that begins when that level arrives. The constructor subscribes to level updates.
 * Each update stores the level and moves the cooldown end to now plus that level's cooldown
 * period. IsFullSyncAllowedFor reads both values.
 */
using System;
using System.Threading.Tasks;
using Weldeza.Networking;
using Weldeza.Networking.Extensions;
using Weldeza.Shared;

namespace Weldeza.Core.Services
{
    public class ApiLimiter : IApiLimiter
    {
        private readonly IApiServiceLevelProvider apiServiceLevelProvider;
        private readonly ITimeService timeService;

        private DateTimeOffset cooldownExpirationTime;
        private ServiceLevel serviceLevel;
        
        public ApiLimiter(IApiServiceLevelProvider apiServiceLevelProvider, ITimeService timeService)
        {
            Ensure.Argument.IsNotNull(apiServiceLevelProvider, nameof(apiServiceLevelProvider));
            Ensure.Argument.IsNotNull(timeService, nameof(timeService));

            this.apiServiceLevelProvider = apiServiceLevelProvider;
            this.timeService = timeService;

            // The level starts as Normal, so this starting value is not read until the first
            // update replaces it.
            cooldownExpirationTime = this.timeService.CurrentDateTime;
            serviceLevel = ServiceLevel.Normal;
            this.apiServiceLevelProvider.ApiServiceLevel.Subscribe(update);
        }

        private void update(ServiceLevel serviceLevel)
        {
            this.serviceLevel = serviceLevel;
            cooldownExpirationTime = timeService.CurrentDateTime + serviceLevel.ToCooldownPeriod();
        }

        public async Task<bool> IsFullSyncAllowedFor(Shared.Models.Sync.SyncRequestOrigin syncOrigin)
        {
            // At the Normal level the cooldown is ignored.
            if (serviceLevel == ServiceLevel.Normal) return true;

            // Requests made to push local changes first ask for a fresh level, and the cooldown check below
            // runs only after that request finishes.
            if (syncOrigin == Shared.Models.Sync.SyncRequestOrigin.DataChange)
                await apiServiceLevelProvider.RequestServiceLevelUpdate();

            return isSyncAllowed();
        }

        /// <summary>
        /// The comparison is strict, so at exactly the expiration instant a sync is still refused.
        /// </summary>
        private bool isSyncAllowed() => timeService.CurrentDateTime > cooldownExpirationTime;
    }
}
