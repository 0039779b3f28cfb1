/*
 * Pairs a title with its time spent, shown as the formatted duration followed by the title.
 */
using System;
using Weldeza.Shared.Extensions;

namespace Weldeza.Shared.Models.TimelineActivity
{
    public record TimelineChunkTitleGroup(string Title, TimeSpan Duration)
    {
        public string DisplayText => $"{Duration.ToFormattedString()} {Title}";
    }
}
