/*
 * Drop-down request whose workspace id may be null, unlike the client and tag requests.
 */
#nullable enable

namespace Weldeza.Shared.Models.DropDowns;

public record ProjectsDropDownRequest(string SearchTerm, long? WorkspaceId) : IDropDownRequest;
