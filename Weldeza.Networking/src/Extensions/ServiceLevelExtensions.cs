using System;

namespace Weldeza.Networking.Extensions
{
    public static class ServiceLevelExtensions
    {
        /// <summary>
        /// How long full syncs wait after the server reported this level.
        /// </summary>
        public static TimeSpan ToCooldownPeriod(this ServiceLevel serviceLevel) => serviceLevel switch
        {
            ServiceLevel.Degraded => TimeSpan.FromMinutes(10),
            ServiceLevel.Critical => TimeSpan.FromMinutes(30),
            _ => TimeSpan.Zero
        };
    }
}
