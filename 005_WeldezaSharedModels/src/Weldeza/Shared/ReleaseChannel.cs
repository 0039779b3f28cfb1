namespace Weldeza.Shared
{
    /// <summary>
    /// The channel an installation takes updates and news from.
    /// </summary>
    public enum ReleaseChannel
    {
        Stable
    }
}
