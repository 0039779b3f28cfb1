/*
 * Converts a SnapTime setting to its length in minutes (one, five or fifteen), and throws
 * NotSupportedException for any other value, including undefined casts.
 */
using System;
using Weldeza.Shared.Models.Settings;

namespace Weldeza.Core.Desktop.UI.Extensions
{
    public static class SnapTimeExtensions
    {
        public static int ToMinutes(this SnapTime snapTime)
        {
            return snapTime switch
            {
                SnapTime.OneMinute => 1,
                SnapTime.FiveMinutes => 5,
                SnapTime.FifteenMinutes => 15,
                _ => throw new NotSupportedException(),
            };
        }
    }
}
