/*
 * Passes the tag names to the Join extension with a comma and space as the separator.
 */
using System.Collections.Generic;
using Weldeza.Shared.Extensions;

namespace Weldeza.Core.Desktop.UI.Transformations
{
    public static class TimeEntryExtensions
    {
        public static string FormatTagNames(IEnumerable<string> tagNames)
            => tagNames.Join(", ");
    }
}
