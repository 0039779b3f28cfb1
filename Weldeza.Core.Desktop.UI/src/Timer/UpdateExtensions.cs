/*
 * Merges two optional tags updates through MatchCombined: when both are present they are joined
 * with TagsUpdate.CombineWith, a single one is passed through as it is, and SelectMany(Identity)
 * flattens the nested option.
 */
using Weldeza.Shared;
using Weldeza.Shared.Extensions;
using static Weldeza.Shared.Extensions.CommonFunctions;

namespace Weldeza.Core.Desktop.UI.Timer
{
    public static class UpdateExtensions
    {
        public static Option<TimeEntryUpdate.TagsUpdate> CombineWith(
            this Option<TimeEntryUpdate.TagsUpdate> tagsUpdate,
            Option<TimeEntryUpdate.TagsUpdate> otherTagsUpdate)
            => tagsUpdate
                .MatchCombined(
                    otherTagsUpdate,
                    (first, second) => first.CombineWith(second),
                    first => first,
                    second => second)
                .SelectMany(Identity);
    }
}
