/*
 * Immutable drop-down request with a search term and a required, non-null workspace id.
 */
#nullable enable

namespace Weldeza.Shared.Models.DropDowns;

public record ClientsDropDownRequest(string SearchTerm, long WorkspaceId) : IDropDownRequest;
