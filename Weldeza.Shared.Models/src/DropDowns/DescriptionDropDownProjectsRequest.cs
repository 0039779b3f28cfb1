/*
 * Immutable drop-down request that carries only a search term and no workspace id.
 */
#nullable enable

namespace Weldeza.Shared.Models.DropDowns;

public record DescriptionDropDownProjectsRequest(string SearchTerm) : IDropDownRequest;
