/*
 * Result listing tags; HasTags is passed in separately, not derived from Tags.
 */
using System.Collections.Immutable;

namespace Weldeza.Shared.Models.DropDowns;

public record TagsDropDownResults(
    ImmutableList<Tag> Tags,
    bool HasTags) : IDropDownResults;
