using System;

namespace Weldeza.Shared
{
    /// <summary>
    /// Callers read the current time through this delegate, so it can be replaced with a fixed
    /// time.
    /// </summary>
    public delegate DateTimeOffset CurrentTimeProvider();
}
