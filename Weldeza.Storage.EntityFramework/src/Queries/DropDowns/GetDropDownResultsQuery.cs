/*
 * Answers drop-down searches by splitting the search term into lowercase words and matching them
 * against the cached projects, tasks, tags, clients and time entries in the cache store. The
 * database is only asked whether anything exists when a search finds nothing, so the user can be
 * shown a hint. ExecuteQuery first rejects terms that are too long or have too many words, then
 * stores the words in a field and opens a database context. It then dispatches on the request's
 * runtime type to one builder per request kind. The builders read the words field, so they rely on
 * ExecuteQuery having set it first.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.AutoComplete;
using Weldeza.Shared.Models.DropDowns;
using Weldeza.Storage.EntityFramework.Utilities;
using Weldeza.Storage.EntityFramework.Extensions;

namespace Weldeza.Storage.EntityFramework.Queries.DropDowns
{
    internal class GetDropDownResultsQuery : DbQuery<IDropDownResults>
    {
        private readonly DropDownCacheStore cacheStore;
        private readonly IDropDownRequest request;

        /// <summary>
        /// A search term longer than this many characters gets empty results before it is split
        /// into words.
        /// </summary>
        private const int searchTermLengthLimit = 50;
        /// <summary>
        /// Caps the number of grouped time-entry suggestions returned by getTimeEntries.
        /// </summary>
        private const int timeEntriesLimit = 10;
        /// <summary>
        /// A term with more distinct words than this gets empty results instead of a search.
        /// </summary>
        private const int numberOfAllowedWordsForFilter = 5;

        /// <summary>
        /// Lowercased, distinct words of the current search term, or an empty array when the term
        /// is null or whitespace; set by ExecuteQuery for the builders to read.
        /// </summary>
        private string[] words;

        public GetDropDownResultsQuery(DbQueryContext context, DropDownCacheStore cacheStore, IDropDownRequest request)
            : base(context)
        {
            this.cacheStore = cacheStore;
            this.request = request;
        }

        protected override IDropDownResults ExecuteQuery()
        {
            // A null term compares as false here, so it passes on and getWords turns it into no
            // words.
            if (request.SearchTerm?.Length > searchTermLengthLimit)
                return getEmptyResults(request);

            words = getWords(request.SearchTerm);
            
            if (words.Length > numberOfAllowedWordsForFilter)
                return getEmptyResults(request);

            words = words.Take(numberOfAllowedWordsForFilter).ToArray();

            // The context is disposed when ExecuteQuery returns, so builders must finish their
            // database queries inside the switch arm that received it.
            using var db = CreateDbContext();

            // A request type not listed here yields null, whereas getEmptyResults throws for one.
            return request switch
            {
                DescriptionDropDownProjectsRequest r => getProjectsResults(r, db),
                DescriptionDropDownSearchRequest _ => getSearchResults(),
                ProjectsDropDownRequest r => getProjectsAndTasksForWorkspace(r, db),
                TagsDropDownRequest r => getTagsResults(r, db),
                ClientsDropDownRequest r => getClientsResults(r, db),
                _ => null
            };
        }

        /// <summary>
        /// Matches projects from all workspaces by their name or client name, and offers every task
        /// of each matched project. When nothing matches, the hint flag reports whether any active
        /// project exists in an accessible workspace.
        /// </summary>
        private IDropDownResults getProjectsResults(DescriptionDropDownProjectsRequest request, WeldezaDatabase db)
        {
            var projects = getProjects(words);
            var tasks = projects.SelectMany(p => p.Tasks);
            var showHintHasProjects = true;

            if (projects.IsEmpty)
                showHintHasProjects = hasAnyProjects(db, null, request.SearchTerm);

            // Builds a map from project id to that project's tasks; for example, tasks with
            // project ids 7, 7 and 9 give 7 → two tasks and 9 → one task.
            var byProject = tasks.GroupBy(t => t.ProjectId)
                                 .ToImmutableDictionary(g => g.Key, g => g.ToImmutableList());

            return new ProjectsDropDownResults(projects, byProject, showHintHasProjects);
        }

        /// <summary>
        /// A non-empty match sets the hint to true without touching the database; otherwise the
        /// hint says whether the workspace has any tags at all.
        /// </summary>
        private IDropDownResults getTagsResults(TagsDropDownRequest request, WeldezaDatabase db)
        {
            var tags = getTags(words, request.WorkspaceId);
            
            if (tags.Count > 0)
                return new TagsDropDownResults(tags, true);

            var hasTagsInWorkspace = hasTags(request.WorkspaceId, db);
            return new TagsDropDownResults(ImmutableList<Tag>.Empty, hasTagsInWorkspace);
        }

        /// <summary>
        /// Works like getTagsResults but for clients of the requested workspace.
        /// </summary>
        private IDropDownResults getClientsResults(ClientsDropDownRequest request, WeldezaDatabase db)
        {
            var clients = getClients(words, request.WorkspaceId);
            if (clients.Count > 0)
                return new ClientsDropDownResults(clients, true);

            var hasClientsInWorkspace = hasClients(request.WorkspaceId, db);
            return new ClientsDropDownResults(ImmutableList<Client>.Empty, hasClientsInWorkspace);
        }

        /// <summary>
        /// Every result built here has its hint flag false or has no flag. An unknown request type
        /// throws.
        /// </summary>
        private IDropDownResults getEmptyResults(IDropDownRequest request)
            => request switch
            {
                DescriptionDropDownProjectsRequest _ => new ProjectsDropDownResults(ImmutableList<ProjectDropDownDto>.Empty,
                    ImmutableDictionary<long, ImmutableList<TaskDropDownDto>>.Empty, false),
                DescriptionDropDownSearchRequest _ => new DescriptionDropDownResults(ImmutableList<TimeEntry>.Empty, ImmutableList<ProjectDropDownDto>.Empty,
                    ImmutableDictionary<long, ImmutableList<TaskDropDownDto>>.Empty, ImmutableList<TaskDropDownDto>.Empty),
                ProjectsDropDownRequest _ => new ProjectsDropDownResults(ImmutableList<ProjectDropDownDto>.Empty,
                    ImmutableDictionary<long, ImmutableList<TaskDropDownDto>>.Empty, false),
                TagsDropDownRequest _ => new TagsDropDownResults(ImmutableList<Tag>.Empty, false),
                ClientsDropDownRequest _ => new ClientsDropDownResults(ImmutableList<Client>.Empty, false),
                _ => throw new ArgumentException()
            };

        /// <summary>
        /// The four lists are searched independently. byProject holds the tasks of projects matched
        /// by name or client, while tasks holds tasks matched by their own name in any project.
        /// </summary>
        private IDropDownResults getSearchResults()
        {
            var timeEntries = getTimeEntries(words);
            var projects = getProjects(words);
            var byProject = projects.SelectMany(p => p.Tasks)
                                    .GroupBy(t => t.ProjectId)
                                    .ToImmutableDictionary(g => g.Key, g => g.ToImmutableList());
            var tasks = getTasks(words);

            return new DescriptionDropDownResults(timeEntries, projects, byProject, tasks);
        }

        private IDropDownResults getProjectsAndTasksForWorkspace(ProjectsDropDownRequest request, WeldezaDatabase db)
        {
            // This list also keeps projects whose tasks match the words, so it is the list shown
            // to the user.
            var projects = getProjects(words, request.WorkspaceId);
            // This list ignores task names, so only projects matched by name or client contribute
            // all their tasks.
            var projectsWithoutNonMatchingTasks = getProjects(words, request.WorkspaceId, false);
            var tasksInMatchedProjects = projectsWithoutNonMatchingTasks.SelectMany(p => p.Tasks);
            // Tasks count here if any single word appears in their name.
            var tasksWithMatchingWord = getTasksWithAnyMatchingWord(words);
            // Merges both task sets, dropping duplicates by Id; a task with Id 5 in both lists
            // appears once, from the first list.
            var tasks = tasksInMatchedProjects.UnionBy(tasksWithMatchingWord, task => task.Id);

            var showHintHasProjects = true;
            if (projects.IsEmpty)
                showHintHasProjects = hasAnyProjects(db, request.WorkspaceId, request.SearchTerm);

            var byProject = tasks.GroupBy(t => t.ProjectId)
                                 .ToImmutableDictionary(g => g.Key, g => g.ToImmutableList());

            return new ProjectsDropDownResults(projects, byProject, showHintHasProjects);
        }

        /// <summary>
        /// Searches projects of every workspace and ignores task names.
        /// </summary>
        private ImmutableList<ProjectDropDownDto> getProjects(string[] searchTermWords)
            => cacheStore.ProjectsAndTasks
                         .WhereForAllWords(searchTermWords, (project, word) =>
                             project.Name.ContainsIgnoringCase(word) ||
                             (project.Client != null && project.Client.Name.ContainsIgnoringCase(word))
                         )
                         .ToImmutableList();

        private ImmutableList<ProjectDropDownDto> getProjects(string[] searchTermWords, long? workspaceId, bool includeNonMatchingProjectsHavingMatchingTasks = true)
        {
            var projects = cacheStore.ProjectsAndTasks;

            // The workspace filter only applies when there are no words; with words, projects from
            // all workspaces are matched.
            if (searchTermWords.None())
            {
                projects = projects.Where(p => p.Workspace.Id == workspaceId).ToImmutableList();
            }
            
            return projects
                .WhereForAllWords(searchTermWords, (project, word) =>
                    project.Name.ContainsIgnoringCase(word) ||
                    (includeNonMatchingProjectsHavingMatchingTasks && project.Tasks.Any(task => task.Name.ContainsIgnoringCase(word))) ||
                    (project.Client != null && project.Client.Name.ContainsIgnoringCase(word))
                ).ToImmutableList();
        }

        /// <summary>
        /// The workspace filter is used only when a workspace id is given and the term is blank;
        /// otherwise every workspace is checked. Only active projects in workspaces that are not
        /// inaccessible count.
        /// </summary>
        private static bool hasAnyProjects(WeldezaDatabase db, long? workspaceId, string searchTerm)
            => db.Projects
                    .ConditionalWhere(p => p.WorkspaceId == workspaceId, workspaceId.HasValue && string.IsNullOrWhiteSpace(searchTerm))
                    .Include(p => p.Workspace)
                    .Any(p => !p.Workspace.IsInaccessible && p.IsActive);

        private static bool hasTags(long workspaceId, WeldezaDatabase db)
        {
            return db.Tags.Any(t => !t.Workspace.IsInaccessible && t.WorkspaceId == workspaceId);
        }

        private static bool hasClients(long workspaceId, WeldezaDatabase db)
        {
            return db.Clients.Any(c => !c.Workspace.IsInaccessible && c.WorkspaceId == workspaceId);
        }

        /// <summary>
        /// For example "  Foo bar\tfoo " becomes ["foo", "bar"]: it is lowercased, split on spaces
        /// and tabs, and repeated words are dropped.
        /// </summary>
        private static string[] getWords(string searchTerm)
            => string.IsNullOrWhiteSpace(searchTerm)
                ? Array.Empty<string>()
                : searchTerm.ToLower().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries).Distinct().ToArray();

        private ImmutableList<Tag> getTags(string[] searchTermWords, long workspaceId)
            => cacheStore.Tags
                        .Where(t => t.WorkspaceId == workspaceId)
                        .WhereForAllWords(searchTermWords, (tag, word) => tag.Name.ContainsIgnoringCase(word))
                        .ToImmutableList();

        private ImmutableList<TaskDropDownDto> getTasks(string[] searchTermWords)
            => cacheStore.ProjectsAndTasks
                .SelectMany(p => p.Tasks)
                .WhereForAllWords(searchTermWords, (task, word) => task.Name.ContainsIgnoringCase(word))
                .ToImmutableList();

        private ImmutableList<TaskDropDownDto> getTasksWithAnyMatchingWord(string[] searchTermWords)
            => cacheStore.ProjectsAndTasks
                .SelectMany(p => p.Tasks)
                .WhereForAnyWord(searchTermWords, (task, word) => task.Name.ContainsIgnoringCase(word))
                .ToImmutableList();

        /// <summary>
        /// A time entry matches a word through its description or its project, client or task name.
        /// Entries with a blank description are dropped. The rest are ordered newest first and
        /// merged into groups with equal description, workspace, project and task. Take is applied
        /// after grouping, so up to ten distinct suggestions remain.
        /// </summary>
        private ImmutableList<TimeEntry> getTimeEntries(string[] searchTermWords)
        {
            var foundTimeEntries = cacheStore
                .TimeEntries
                .WhereForAllWords(searchTermWords, (te, word) =>
                    te.Description.ContainsIgnoringCase(word) ||
                    (te.Project != null && te.Project.Name.ContainsIgnoringCase(word)) ||
                    (te.Project != null && te.Project.Client != null && te.Project.Client.Name.ContainsIgnoringCase(word)) ||
                    (te.Task != null && te.Task.Name.ContainsIgnoringCase(word)))
                .Where(te => !string.IsNullOrWhiteSpace(te.Description))
                .OrderByDescending(te => te.Start)
                .GroupBy(te => new DistinctTimeEntryProperties(te), (b, items) => getTimeEntry(b, items))
                .Take(timeEntriesLimit)
                .ToImmutableList();

            return foundTimeEntries;
        }

        private ImmutableList<Client> getClients(string[] searchTermWords, long workspaceId)
        {
            return cacheStore.Clients
                        .Where(c => c.WorkspaceId == workspaceId)
                        .WhereForAllWords(searchTermWords, (client, word) => client.Name.ContainsIgnoringCase(word))
                        .ToImmutableList();
        }

        /// <summary>
        /// Keeps the first entry of the group; because grouping follows the newest-first order,
        /// this is the most recent one when the source is enumerated in memory.
        /// </summary>
        private static TimeEntry getTimeEntry(DistinctTimeEntryProperties b, System.Collections.Generic.IEnumerable<TimeEntry> items)
        {
            var timeEntry = items.First();

            // Entries whose tag sets differ cannot share one set of tags, so the suggestion is
            // stripped of them.
            if (!allTimeEntriesHaveSameTags(items))
                timeEntry = getTimeEntryWithoutTags(timeEntry);

            return timeEntry;
        }

        private static bool allTimeEntriesHaveSameTags(System.Collections.Generic.IEnumerable<TimeEntry> timeEntries)
            => timeEntries.GroupBy(te => string.Join(",", te.TagsIds.OrderBy(id => id))).Count() is 1;

        /// <summary>
        /// Copies every field of the entry, but sets tag ids, tags and the user account array to
        /// empty.
        /// </summary>
        private static TimeEntry getTimeEntryWithoutTags(TimeEntry other)
        {
            return new TimeEntry(
                other.Id, other.ServerId, other.At, other.Description, other.Start, other.Duration, other.IsBillable, other.WorkspaceId, other.Workspace,
                other.ProjectId, other.Project, other.TaskId, other.Task, other.UserServerId, ImmutableList.Create<long>(), ImmutableList.Create<Tag>(), Array.Empty<UserAccount>(),
                other.IsInaccessible, other.IsDeleted, other.ServerDeletedAt, other.SyncStatus, other.LastSyncErrorMessage);
        }

        /// <summary>
        /// Record equality compares these four values, which is what lets GroupBy merge time
        /// entries that differ only in their other fields.
        /// </summary>
        private record DistinctTimeEntryProperties(string Description, long? WorkspaceId, long? ProjectId, long? TaskId)
        {
            public DistinctTimeEntryProperties(TimeEntry timeEntry)
                : this(timeEntry.Description, timeEntry.WorkspaceId, timeEntry.ProjectId, timeEntry.TaskId)
            {
            }
        }
    }
}
