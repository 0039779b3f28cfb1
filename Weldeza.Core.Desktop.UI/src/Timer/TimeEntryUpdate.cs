/*
 * Describes a partial change to a time entry in which each Option field left unset means "keep the
 * current value". CombineWith merges a later update into an earlier one: the later update's set
 * fields win, tags go through their own merge, and the start-if-not-running flags are ORed. The
 * nested records carry the project and task, tag, and invitee payloads.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using Weldeza.Core.Analytics;
using Weldeza.Shared;

namespace Weldeza.Core.Desktop.UI.Timer
{
    public record TimeEntryUpdate(
        Option<long> WorkspaceId = default,
        Option<string> Description = default,
        Option<bool> IsBillable = default,
        Option<TimeEntryUpdate.ProjectUpdate> ProjectAndTask = default,
        Option<TimeEntryUpdate.TagsUpdate> Tags = default,
        Option<TimeEntryUpdate.InviteesUpdate> Sharing = default,
        Option<DateTimeOffset> StartTime = default,
        Option<long?> Duration = default,
        bool StartTimeEntryIfNotRunning = false,
        TimeEntryChangeElement ChangeElement = TimeEntryChangeElement.Unspecified)
    {
        /// <summary>
        /// Each field takes other's value when set and falls back to this one's. Tags are merged by
        /// the tag-level toggle logic instead.
        /// </summary>
        public TimeEntryUpdate CombineWith(TimeEntryUpdate other)
            => new TimeEntryUpdate(
                other.WorkspaceId.Or(WorkspaceId),
                other.Description.Or(Description),
                other.IsBillable.Or(IsBillable),
                other.ProjectAndTask.Or(ProjectAndTask),
                Tags.CombineWith(other.Tags),
                other.Sharing.Or(Sharing),
                other.StartTime.Or(StartTime),
                other.Duration.Or(Duration),
                other.StartTimeEntryIfNotRunning || StartTimeEntryIfNotRunning);

        public record ProjectUpdate(
            long? Id,
            string? Name,
            string? Color,
            string? ClientName,
            bool? IsBillable,
            TaskUpdate? Task,
            long? WorkspaceId = default)
        {
            /// <summary>
            /// Null ids and names with IsBillable false and NoTask describe a time entry with no
            /// project or task.
            /// </summary>
            public static ProjectUpdate NoProject { get; } =
                new ProjectUpdate(null, null, null, null, false, TaskUpdate.NoTask);
        }

        public record TaskUpdate(long? Id, string? Name)
        {
            public static TaskUpdate NoTask { get; } = new TaskUpdate(null, null);
        }

        public record TagUpdate(long Id, string Name)
        {
            public TagsUpdate ToTagsUpdate() =>
                new TagsUpdate(ImmutableList.Create(this));
        }

        // This class replaces "My List + New Tag = New List containing both + Old Tags - Deleted Tags" with
        // "My List + Tags Action = Updated List"
        public record TagsUpdate(ImmutableList<TagUpdate> TagUpdates)
        {
            /// <summary>
            /// Updates sharing an Id cancel in pairs. For example, [A, B] combined with [B, C]
            /// gives B twice, so B is dropped and [A, C] remains. Groups keep the order in which
            /// each Id first appears, and an odd-sized group keeps its first entry.
            /// </summary>
            public Option<TagsUpdate> CombineWith(TagsUpdate otherTagsUpdate)
            {
                var newUpdates = (TagUpdates
                        .Concat(otherTagsUpdate.TagUpdates))
                    .GroupBy(tagUpdate => tagUpdate.Id)
                    .Select(group => group.Count() % 2 == 0
                        ? Option<TagUpdate>.None
                        : group.First())
                    .Aggregate(
                        ImmutableList<TagUpdate>.Empty,
                        (list, tagUpdateOption) => tagUpdateOption.Match(
                            list.Add,
                            () => list));

                // An empty result becomes None rather than an empty tag list, so no tag change is
                // carried forward.
                return newUpdates.Any() ? new TagsUpdate(newUpdates) : Option.None;
            }
        }

        public record InviteesUpdate(
            ImmutableHashSet<long> InviteesServerIds);
    }
}
