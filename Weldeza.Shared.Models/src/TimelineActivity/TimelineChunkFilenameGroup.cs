/*
 * Groups per-title durations under one file name, keeping the title groups in order and totalling
 * their durations so the display text shows the combined time before the bare file name.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using Weldeza.Shared.Extensions;

namespace Weldeza.Shared.Models.TimelineActivity
{
    public record TimelineChunkFilenameGroup
    {
        public string Filename { get; }
        public TimeSpan Duration { get; }
        public ImmutableList<TimelineChunkTitleGroup> Items { get; }
        public string DisplayText => $"{Duration.ToFormattedString()} {Filename}";

        public TimelineChunkFilenameGroup(string filename, IEnumerable<TimelineChunkTitleGroup> titleGroups)
        {
            // Drops any directory part, so "/home/u/notes.md" becomes "notes.md".
            Filename = Path.GetFileName(filename);
            Items = titleGroups.ToImmutableList();
            Duration = titleGroups.Sum(titleGroup => titleGroup.Duration);
        }
    }
}
