/*
 * Drop-down request that carries only a search term; as a record, it compares by value.
 */
#nullable enable

namespace Weldeza.Shared.Models.DropDowns;

public record DescriptionDropDownSearchRequest(string SearchTerm) : IDropDownRequest;
