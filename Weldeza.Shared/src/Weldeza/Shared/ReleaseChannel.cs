namespace Weldeza.Shared
{
    public enum ReleaseChannel
    {
        Stable
    }
}
