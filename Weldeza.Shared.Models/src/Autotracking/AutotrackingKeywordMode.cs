namespace Weldeza.Shared.Models.Autotracking
{
    /// <summary>
    /// Contains (the default) matches the keyword as one phrase, AllWords matches each of its
    /// words anywhere in the title.
    /// </summary>
    public enum AutotrackingKeywordMode
    {
        Contains,
        AllWords
    }
}
