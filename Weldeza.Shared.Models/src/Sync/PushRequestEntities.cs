/*
 * Bundles every change a sync push sends into one snapshot fixed at construction. Workspaces,
 * clients, tasks and tags appear only as created lists. Projects, favorites, time entries and
 * goals each carry created, updated and deleted lists through the nested record. Pin updates,
 * resolved invitations, preferences and the user travel alongside them.
 */
using System.Collections.Immutable;
using Weldeza.Shared.Models;

#nullable disable

namespace Weldeza.Shared.Models.Sync;

public class PushRequestEntities
{
    public ImmutableList<Workspace> CreatedWorkspaces { get; }
    public ImmutableList<Client> CreatedClients { get; }
    public ImmutableList<Task> CreatedTasks { get; }
    public ImmutableList<Tag> CreatedTags { get; }

    public EntityActionCollection<Project> Projects { get; }
    public EntityActionCollection<Favorite> Favorites { get; }
    public EntityActionCollection<TimeEntry> TimeEntries { get; }
    public EntityActionCollection<Goal> Goals { get; }

    public ImmutableList<SharedTimeEntryInvitation> ResolvedSharedTimeEntriesInvitations { get; }
    public ImmutableList<Project> UpdatedProjectPins { get; }

    public PreferencesPushRequest Preferences { get; }
    public User User { get; }

    /// <summary>
    /// Arguments are stored as given, with no copy and no null check, since nullable analysis is
    /// off here. The parameter order differs from the property order, and
    /// sharedTimeEntryInvitations fills ResolvedSharedTimeEntriesInvitations, so named arguments
    /// help keep same-typed lists in their intended slots.
    /// </summary>
    public PushRequestEntities(
        ImmutableList<Workspace> createdWorkspaces,
        ImmutableList<Client> createdClients,
        EntityActionCollection<Project> projects,
        ImmutableList<Task> createdTasks,
        ImmutableList<Tag> createdTags,
        EntityActionCollection<Favorite> favorites,
        EntityActionCollection<TimeEntry> timeEntries,
        ImmutableList<SharedTimeEntryInvitation> sharedTimeEntryInvitations,
        EntityActionCollection<Goal> goals,
        ImmutableList<Project> updatedProjectPins,
        PreferencesPushRequest preferences,
        User user)
    {
        CreatedWorkspaces = createdWorkspaces;
        CreatedClients = createdClients;
        Projects = projects;
        CreatedTasks = createdTasks;
        CreatedTags = createdTags;
        Favorites = favorites;
        TimeEntries = timeEntries;
        Goals = goals;
        UpdatedProjectPins = updatedProjectPins;
        Preferences = preferences;
        ResolvedSharedTimeEntriesInvitations = sharedTimeEntryInvitations;
        User = user;
    }

    /// <summary>
    /// Holds one entity kind's changes split by action; as a record, two instances compare equal
    /// when their three list references match.
    /// </summary>
    public record EntityActionCollection<T>(
        ImmutableList<T> Created,
        ImmutableList<T> Updated,
        ImmutableList<T> Deleted);
}
