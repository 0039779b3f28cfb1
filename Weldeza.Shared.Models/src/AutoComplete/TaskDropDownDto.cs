/*
 * Immutable record that describes a task alongside its project's and workspace's identifiers and
 * names, plus its client.
 */
namespace Weldeza.Shared.Models.AutoComplete;

public record TaskDropDownDto(
    long Id,
    string Name,
    long ProjectId,
    string ProjectName,
    string ProjectColor,
    bool? IsBillable,
    long WorkspaceId,
    string WorkspaceName,
    ClientDropDownDto Client);
