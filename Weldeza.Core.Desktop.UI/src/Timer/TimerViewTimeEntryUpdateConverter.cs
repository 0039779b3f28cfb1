/*
 * Turns selections from the timer view's group lists, description dropdown and tag items into
 * TimeEntryUpdate values. It then merges such an update with an existing TimeEntry to build the
 * DTOs for updating one entry, creating an entry or updating a group of entries. The
 * ToTimerViewTimeEntryUpdate overloads pick fields by the runtime type of the selected view model
 * and mark each update with the TimeEntryChangeElement it came from. The DTO builders fill each
 * field from the update when it holds one and from the entry otherwise, folding tags as toggles
 * and replacing sharing outright. IsEditingTimeEntry gates the two update builders, which return
 * null when nothing would change.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using Weldeza.Core.Desktop.UI.DropDowns.Project;
using Weldeza.Core.Desktop.UI.DropDowns.Tags;
using Weldeza.Core.Desktop.UI.ViewModels.DropDowns.Description;
using Weldeza.Shared;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.DTO;

namespace Weldeza.Core.Desktop.UI.Timer
{
    public static class TimerViewTimeEntryUpdateConverter
    {
        /// <summary>
        /// Converts a project, task or no-project item from a grouped list; the project and task
        /// part comes from ToProjectUpdate below. A null IsBillable on the project becomes false
        /// through GetValueOrDefault, so a project with no billing value marks the entry
        /// non-billable.
        /// </summary>
        public static TimeEntryUpdate ToTimerViewTimeEntryUpdate(
            this IGroupViewModel item)
        {
            switch (item)
            {
                case ProjectItemViewModel vm:
                    return new TimeEntryUpdate(
                        WorkspaceId: vm.WorkspaceId,
                        IsBillable: vm.IsBillable.GetValueOrDefault(),
                        ProjectAndTask: vm.ToProjectUpdate(),
                        ChangeElement: Weldeza.Core.Analytics.TimeEntryChangeElement.Project);

                // The billable flag is read from the task's parent project, not from the task
                // itself.
                case TaskItemViewModel vm:
                    return new TimeEntryUpdate(
                        WorkspaceId: vm.WorkspaceId,
                        IsBillable: vm.Project.IsBillable.GetValueOrDefault(),
                        ProjectAndTask: vm.ToProjectUpdate(),
                        ChangeElement: Weldeza.Core.Analytics.TimeEntryChangeElement.Project);

                // Choosing no project sets billable to false explicitly.
                case NoProjectItemViewModel vm:
                    return new TimeEntryUpdate(
                        WorkspaceId: vm.WorkspaceId,
                        IsBillable: false,
                        ProjectAndTask: vm.ToProjectUpdate(),
                        ChangeElement: Weldeza.Core.Analytics.TimeEntryChangeElement.Project);

                // Any other IGroupViewModel implementation is rejected, with its runtime type
                // named in the message.
                default:
                    throw new InvalidOperationException($"Cannot convert {item.GetType()} type to {typeof(TimeEntryUpdate)}");
            }
        }

        /// <summary>
        /// Converts an item picked in the description dropdown. Suggestion items set a description
        /// as well as project and task. Projects-mode and tags-mode items leave description and
        /// billable out of the update, so the DTO builders keep the entry's current values for
        /// them.
        /// </summary>
        public static TimeEntryUpdate ToTimerViewTimeEntryUpdate(
            this IDescriptionDropDownItemViewModel item)
        {
            switch (item)
            {
                // A suggested time entry copies its whole content, including its tags. The tags
                // are wrapped as a TagsUpdate, which the DTO builders apply as toggles against the
                // entry's existing tags, so a tag the entry already has is removed rather than
                // kept.
                case SuggestionsModeTimeEntryViewModel vm:
                    return new TimeEntryUpdate(
                        WorkspaceId: vm.WorkspaceId,
                        Description: vm.Description,
                        IsBillable: vm.IsBillable,
                        ProjectAndTask: new TimeEntryUpdate.ProjectUpdate(
                            vm.ProjectId,
                            vm.ProjectName,
                            vm.ProjectColor,
                            vm.ClientName,
                            vm.ProjectIsBillable,
                            new TimeEntryUpdate.TaskUpdate(vm.TaskId, vm.TaskName)),
                        Tags: new TimeEntryUpdate.TagsUpdate(vm.Tags),
                        ChangeElement: Weldeza.Core.Analytics.TimeEntryChangeElement.DescriptionDropdown);

                // A suggested project replaces the description with an empty constant and sets no
                // task; its IsBillable fills both the entry's billable flag and the project's.
                case SuggestionsModeProjectViewModel vm:
                {
                    const string emptyDescription = "";
                    return new TimeEntryUpdate(
                        WorkspaceId: vm.WorkspaceId,
                        Description: emptyDescription,
                        IsBillable: vm.IsBillable,
                        ProjectAndTask: new TimeEntryUpdate.ProjectUpdate(
                            vm.Id,
                            vm.ProjectName,
                            vm.ProjectColor,
                            vm.ClientName,
                            vm.IsBillable,
                            TimeEntryUpdate.TaskUpdate.NoTask),
                        ChangeElement: Weldeza.Core.Analytics.TimeEntryChangeElement.DescriptionDropdown);
                }

                // A suggested task also sets the description to an empty constant; the entry's
                // billable flag comes from vm.IsBillable, while the project part uses
                // ProjectIsBillable.
                case SuggestionsModeTaskViewModel vm:
                    const string emptyName = "";
                    return new TimeEntryUpdate(
                        WorkspaceId: vm.WorkspaceId,
                        Description: emptyName,
                        IsBillable: vm.IsBillable,
                        ProjectAndTask: new TimeEntryUpdate.ProjectUpdate(
                            vm.ProjectId,
                            vm.ProjectName,
                            vm.ProjectColor,
                            vm.ClientName,
                            vm.ProjectIsBillable,
                            new TimeEntryUpdate.TaskUpdate(vm.Id, vm.TaskName)),
                        ChangeElement: Weldeza.Core.Analytics.TimeEntryChangeElement.DescriptionDropdown);

                case ProjectsModeProjectViewModel vm:
                    return new TimeEntryUpdate(
                        vm.WorkspaceId,
                        ProjectAndTask: new TimeEntryUpdate.ProjectUpdate(
                            vm.Id,
                            vm.Name,
                            vm.Color,
                            vm.ClientName,
                            vm.IsBillable,
                            TimeEntryUpdate.TaskUpdate.NoTask),
                        ChangeElement: Weldeza.Core.Analytics.TimeEntryChangeElement.DescriptionDropdown);

                // No workspace is set here, so the entry's workspace is kept; billable is forced
                // to false, as in the group-list no-project case.
                case ProjectsModeNoProjectViewModel _:
                    var noProjectUpdate = TimeEntryUpdate.ProjectUpdate.NoProject;
                    return new TimeEntryUpdate(
                        IsBillable: false,
                        ProjectAndTask: noProjectUpdate,
                        ChangeElement: Weldeza.Core.Analytics.TimeEntryChangeElement.DescriptionDropdown);

                case ProjectsModeTaskViewModel vm:
                    return new TimeEntryUpdate(
                        vm.WorkspaceId,
                        ProjectAndTask: new TimeEntryUpdate.ProjectUpdate(
                            vm.ProjectId,
                            vm.ProjectName,
                            vm.ProjectColor,
                            vm.ClientName,
                            vm.ProjectIsBillable,
                            new TimeEntryUpdate.TaskUpdate(vm.Id, vm.Name)),
                        ChangeElement: Weldeza.Core.Analytics.TimeEntryChangeElement.DescriptionDropdown);

                // A single picked tag becomes a one-item toggle: through aggregateTags it is added
                // if the entry lacks it and removed if the entry has it.
                case TagsModeTagViewModel vm:
                    return new TimeEntryUpdate(
                        vm.WorkspaceId,
                        Tags: new TimeEntryUpdate.TagUpdate(vm.Id, vm.Name)
                            .ToTagsUpdate(),
                        ChangeElement: Weldeza.Core.Analytics.TimeEntryChangeElement.DescriptionDropdown);

                default:
                    throw new InvalidOperationException("Invalid selected item.");
            }
        }

        /// <summary>
        /// Builds the project-and-task part used by the group-list conversion. A plain project is
        /// paired with NoTask instead of keeping the entry's current task. A task carries its
        /// parent project's fields and workspace, so picking a task also sets that project.
        /// </summary>
        public static TimeEntryUpdate.ProjectUpdate ToProjectUpdate(this IGroupViewModel item)
        {
            switch (item)
            {
                case ProjectItemViewModel vm:
                    return new TimeEntryUpdate.ProjectUpdate(
                        Id: vm.Id,
                        Name: vm.Name,
                        Color: vm.Color,
                        ClientName: vm.ClientName,
                        IsBillable: vm.IsBillable,
                        Task: TimeEntryUpdate.TaskUpdate.NoTask,
                        WorkspaceId: vm.WorkspaceId);

                case TaskItemViewModel vm:
                    return new TimeEntryUpdate.ProjectUpdate(
                        Id: vm.Project.Id,
                        Name: vm.Project.Name,
                        Color: vm.Project.Color,
                        ClientName: vm.Project.ClientName,
                        IsBillable: vm.Project.IsBillable,
                        Task: new TimeEntryUpdate.TaskUpdate(vm.Id, vm.Name),
                        WorkspaceId: vm.Project.WorkspaceId);

                // Returns the shared NoProject value; nothing is read from the view model.
                case NoProjectItemViewModel _:
                    return TimeEntryUpdate.ProjectUpdate.NoProject;

                default:
                    throw new InvalidOperationException($"Cannot convert {item.GetType()} type to {typeof(TimeEntryUpdate.ProjectUpdate)}");
            }
        }

        /// <summary>
        /// Produces an update that holds only a one-tag toggle, so every other field falls back to
        /// the entry in the DTO builders.
        /// </summary>
        public static TimeEntryUpdate ToTimerViewTimeEntryUpdate(
            this TagItemViewModel tagItem)
        {
            var tags = new TimeEntryUpdate.TagUpdate(tagItem.Id, tagItem.Name).ToTagsUpdate();

            return new TimeEntryUpdate(
                Tags: tags,
                ChangeElement: Weldeza.Core.Analytics.TimeEntryChangeElement.Tag);
        }

        /// <summary>
        /// Returns null when IsEditingTimeEntry finds no present field that differs from the entry.
        /// Otherwise each field takes the update's value if it has one and the entry's value if
        /// not, so the DTO carries a full set of fields.
        /// </summary>
        public static UpdateTimeEntryDto? ToUpdateTimeEntryDto(
            this TimeEntryUpdate timeEntryUpdate,
            TimeEntry timeEntry)
        {
            var isEditingTimeEntry = timeEntryUpdate.IsEditingTimeEntry(timeEntry);

            if (!isEditingTimeEntry)
                return null;

            var id = timeEntry.Id;
            var description = timeEntryUpdate.Description.ValueOr(timeEntry.Description);
            var startTime = timeEntryUpdate.StartTime.ValueOr(timeEntry.Start);
            var duration = timeEntryUpdate.Duration.ValueOr(timeEntry.Duration);
            var workspaceId = timeEntryUpdate.WorkspaceId.ValueOr(timeEntry.WorkspaceId);
            // Project and task ids are both read from the one ProjectAndTask update and fall back
            // to the entry's ids when it is absent.
            var projectId = timeEntryUpdate
                .ProjectAndTask
                .Select(projectUpdate => projectUpdate.Id)
                .ValueOr(timeEntry.ProjectId);
            var taskId = timeEntryUpdate
                .ProjectAndTask
                .Select(projectUpdate => projectUpdate.Task?.Id)
                .ValueOr(timeEntry.TaskId);
            var isBillable = timeEntryUpdate.IsBillable.ValueOr(timeEntry.IsBillable);
            // Tags are folded as toggles and sharing is replaced as a whole; see the two helpers
            // below.
            var tagIds = aggregateTags(timeEntryUpdate, timeEntry);
            var sharedWithServerUserIds = extractUserServerIds(timeEntryUpdate, timeEntry);

            return new UpdateTimeEntryDto(
                id,
                description,
                startTime,
                duration,
                workspaceId,
                projectId,
                taskId,
                isBillable,
                tagIds,
                sharedWithServerUserIds);
        }

        /// <summary>
        /// Unlike the update builder, this has no IsEditingTimeEntry check and never returns null.
        /// An update with no fields gives a DTO copied from the entry, without the entry's id.
        /// </summary>
        public static CreateTimeEntryDto ToCreateTimeEntryDto(
            this TimeEntryUpdate timeEntryUpdate,
            TimeEntry timeEntry)
        {
            var description = timeEntryUpdate.Description.ValueOr(timeEntry.Description);
            var startTime = timeEntryUpdate.StartTime.ValueOr(timeEntry.Start);
            var duration = timeEntryUpdate.Duration.ValueOr(timeEntry.Duration);
            var isBillable = timeEntryUpdate.IsBillable.ValueOr(timeEntry.IsBillable);
            var workspaceId = timeEntryUpdate.WorkspaceId.ValueOr(timeEntry.WorkspaceId);
            var projectId = timeEntryUpdate
                .ProjectAndTask
                .Select(projectUpdate => projectUpdate.Id)
                .ValueOr(timeEntry.ProjectId);
            var taskId = timeEntryUpdate
                .ProjectAndTask
                .Select(projectUpdate => projectUpdate.Task?.Id)
                .ValueOr(timeEntry.TaskId);
            var tagIds = aggregateTags(timeEntryUpdate, timeEntry);
            var sharedWithServerUserIds = extractUserServerIds(timeEntryUpdate, timeEntry);

            return new CreateTimeEntryDto(
                description,
                startTime,
                duration,
                isBillable,
                workspaceId,
                projectId,
                taskId,
                tagIds,
                sharedWithServerUserIds);
        }

        /// <summary>
        /// Starts from the entry's current tag ids and applies each TagUpdate in order through
        /// toggleTag. Example: entry tags [1, 2] with toggles for 2 then 3 give [1, 3], and
        /// toggling the same id twice leaves the list as it was. With no Tags in the update, the
        /// entry's tags are used.
        /// </summary>
        private static long[] aggregateTags(TimeEntryUpdate timeEntryUpdate, TimeEntry timeEntry)
            => timeEntryUpdate
                .Tags
                .Select(tags => tags.TagUpdates.Aggregate(timeEntry.TagsIds, toggleTag))
                .ValueOr(timeEntry.TagsIds)
                .ToArray();

        /// <summary>
        /// Invitee ids from a sharing update replace the entry's list instead of being merged with
        /// it; without a sharing update, the entry's shared user ids are kept.
        /// </summary>
        private static long[] extractUserServerIds(TimeEntryUpdate timeEntryUpdate, TimeEntry timeEntry)
            => timeEntryUpdate
                .Sharing
                .Select(update => update.InviteesServerIds.ToArray())
                .ValueOr(timeEntry.SharedWithServerUserIds.ToArray());

        /// <summary>
        /// Builds one update for the entries whose ids are in timeEntryGroupIds, using timeEntry
        /// alone for fallback values and the same null rule as ToUpdateTimeEntryDto. Start time,
        /// duration and sharing are not part of this DTO.
        /// </summary>
        public static UpdateTimeEntryGroupDto? ToUpdateTimeEntryGroupDto(
            this TimeEntryUpdate timeEntryUpdate,
            TimeEntry timeEntry,
            long[] timeEntryGroupIds)
        {
            var isEditingTimeEntry = timeEntryUpdate.IsEditingTimeEntry(timeEntry);

            if (!isEditingTimeEntry)
                return null;

            var ids = timeEntryGroupIds;
            var description = timeEntryUpdate.Description.ValueOr(timeEntry.Description);
            var workspaceId = timeEntryUpdate.WorkspaceId.ValueOr(timeEntry.WorkspaceId);
            var projectId = timeEntryUpdate
                .ProjectAndTask
                .Select(projectUpdate => projectUpdate.Id)
                .ValueOr(timeEntry.ProjectId);
            var taskId = timeEntryUpdate
                .ProjectAndTask
                .Select(projectUpdate => projectUpdate.Task?.Id)
                .ValueOr(timeEntry.TaskId);
            var isBillable = timeEntryUpdate.IsBillable.ValueOr(timeEntry.IsBillable);
            // Same fold as aggregateTags, so the tag list sent for the whole group is computed
            // only from this one entry's tags.
            var tagIds = timeEntryUpdate
                .Tags
                .Select(tags => tags.TagUpdates.Aggregate(timeEntry.TagsIds, toggleTag))
                .ValueOr(timeEntry.TagsIds)
                .ToArray();
            return new UpdateTimeEntryGroupDto(
                ids,
                description,
                workspaceId,
                projectId,
                taskId,
                isBillable,
                tagIds);
        }

        /// <summary>
        /// True when any field the update holds differs from the entry; project and task count as
        /// changed if either id differs. Tags and sharing count as an edit whenever present, even
        /// if the toggles would cancel out. Example: an update holding only a Description equal to
        /// the entry's gives false, so ToUpdateTimeEntryDto returns null.
        /// </summary>
        public static bool IsEditingTimeEntry(this TimeEntryUpdate timeEntryUpdate, TimeEntry timeEntry)
            => timeEntryUpdate.Description.Select(value => value != timeEntry.Description).ValueOr(false)
               || timeEntryUpdate.StartTime.Select(value => value != timeEntry.Start).ValueOr(false)
               || timeEntryUpdate.Duration.Select(value => value != timeEntry.Duration).ValueOr(false)
               || timeEntryUpdate.WorkspaceId.Select(value => value != timeEntry.WorkspaceId).ValueOr(false)
               || timeEntryUpdate
                      .ProjectAndTask
                      .Select(value => value.Id != timeEntry.ProjectId || value.Task?.Id != timeEntry.TaskId)
                      .ValueOr(false)
               || timeEntryUpdate.IsBillable.Select(value => value != timeEntry.IsBillable).ValueOr(false)
               || timeEntryUpdate.Tags.Select(_ => true).ValueOr(false)
               || timeEntryUpdate.Sharing.Select(_ => true).ValueOr(false);

        /// <summary>
        /// Adds the id when it is missing and removes it when present. ImmutableList operations
        /// return new lists, so the entry's own TagsIds is not modified.
        /// </summary>
        private static ImmutableList<long> toggleTag(ImmutableList<long> tagIds, TimeEntryUpdate.TagUpdate tag)
            => tagIds.Contains(tag.Id) ? tagIds.Remove(tag.Id) : tagIds.Add(tag.Id);
    }
}
