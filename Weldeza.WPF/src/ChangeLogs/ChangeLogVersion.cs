/*
 * One release: its version text, its release date text (empty when the tag had no date) and its
 * entries.
 */
using System.Collections.Immutable;

namespace Weldeza.WPF.ChangeLogs;

public record ChangeLogVersion(string Version, string ReleaseDate, ImmutableList<ChangelogEntry> Entries);
