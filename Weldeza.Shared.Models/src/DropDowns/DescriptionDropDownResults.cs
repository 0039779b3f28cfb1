/*
 * Immutable drop-down result that bundles time entries, projects, a flat task list and task lists
 * grouped under long keys.
 */
using System.Collections.Immutable;
using Weldeza.Shared.Models.AutoComplete;

namespace Weldeza.Shared.Models.DropDowns;

public record DescriptionDropDownResults(
    ImmutableList<TimeEntry> TimeEntries,
    ImmutableList<ProjectDropDownDto> Projects,
    ImmutableDictionary<long, ImmutableList<TaskDropDownDto>> ProjectToTasksMap,
    ImmutableList<TaskDropDownDto> Tasks) : IDropDownResults;
