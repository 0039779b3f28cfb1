/*
 * Drop-down result that pairs projects with task lists keyed by long; HasAnyProjects is passed in
 * rather than computed from Projects.
 */
using System.Collections.Immutable;
using Weldeza.Shared.Models.AutoComplete;

namespace Weldeza.Shared.Models.DropDowns;

public record ProjectsDropDownResults(
    ImmutableList<ProjectDropDownDto> Projects,
    ImmutableDictionary<long, ImmutableList<TaskDropDownDto>> Tasks,
    bool HasAnyProjects) : IDropDownResults;
