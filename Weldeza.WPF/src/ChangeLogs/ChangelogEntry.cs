namespace Weldeza.WPF.ChangeLogs;

/// <summary>
/// One release-note line: its kind and the text after the type marker.
/// </summary>
public record ChangelogEntry(ChangelogEntry.EntryType Type, string Text)
{
    public enum EntryType
    {
        Feature,
        Improvement,
        BugFix
    }
}
