/*
 * Immutable drop-down request with a search term and a required workspace id.
 */
#nullable enable

namespace Weldeza.Shared.Models.DropDowns;

public record TagsDropDownRequest(string SearchTerm, long WorkspaceId) : IDropDownRequest;
