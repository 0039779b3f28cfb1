namespace Weldeza.Shared
{
    /// <summary>
    /// Classic shows "01:05:09" (two-digit hours); Improved shows "1:05:09".
    /// </summary>
    public enum DurationFormat
    {
        Classic,
        Improved
    }
}
