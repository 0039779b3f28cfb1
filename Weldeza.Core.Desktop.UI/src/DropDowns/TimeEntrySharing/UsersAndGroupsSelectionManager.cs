/*
 * Keeps a workspace's selected users and selected groups in step. A group is marked selected once
 * all of its users are selected, and selecting or deselecting a group carries over to its users.
 * The constructor builds two fixed lookups: group id to member user ids, and user id to group ids.
 * Initialize seeds the user selection and infers the groups it fully covers. Each toggle runs
 * under one lock, applies the select or deselect step for a user or a group, and returns an
 * immutable snapshot of both sets.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Models;

namespace Weldeza.Core.Desktop.UI.DropDowns.TimeEntrySharing;

public class UsersAndGroupsSelectionManager
{
    public record Selection(
        ImmutableHashSet<long> SelectedUserServerIds,
        ImmutableHashSet<long> SelectedGroupIds);
    
    /// <summary>
    /// Both maps are filled once in the constructor and are only read afterwards.
    /// </summary>
    private readonly Dictionary<long, HashSet<long>> usersByGroupId = new();
    private readonly Dictionary<long, HashSet<long>> groupsByUserId = new();
    /// <summary>
    /// Not readonly because Initialize replaces the whole set.
    /// </summary>
    private HashSet<long> selectedUsersIds = new();
    private readonly HashSet<long> selectedGroupsIds = new();

    /// <summary>
    /// Guards the selection sets during Initialize and the toggles.
    /// </summary>
    private readonly object threadAccess = new();
    
    public UsersAndGroupsSelectionManager(WorkspaceUsersAndGroups usersAndGroups)
    {
        usersByGroupId = usersAndGroups.Groups
                                       .ToDictionary(g => g.Id,
                                                     g => g.Users.Select(u => u.ServerId).ToHashSet());
        
        // For each user who belongs to at least one group, this lists the ids of the groups that
        // contain them.
        groupsByUserId = usersAndGroups.Groups
                                       .ToInvertedCollectionDictionary(g => g.Users, u => u.ServerId)
                                       .ToDictionary(i => i.Key, i => i.Value.Select(g => g.Id).ToHashSet());

        // Users in no group get an empty set, so later lookups by user id find an entry instead of
        // throwing KeyNotFoundException.
        foreach (var user in usersAndGroups.Users)
            if (!groupsByUserId.ContainsKey(user.ServerId))
                groupsByUserId[user.ServerId] = new HashSet<long>();
    }
    
    /// <summary>
    /// An id not known to the constructor makes the groupsByUserId lookup throw.
    /// </summary>
    public Selection Initialize(IEnumerable<long> initiallySelectedUsersIds)
    {
        lock (threadAccess)
        {
            selectedUsersIds = initiallySelectedUsersIds.ToHashSet();
            // Example: with group 7 = {1,2}, initial users {1,2,3} reselect group 7, but initial
            // users {1,3} do not.
            var groupsToReselect =
                selectedUsersIds
                    .SelectMany(userId => groupsByUserId[userId])
                    .Distinct()
                    .Where(groupId => usersByGroupId[groupId].All(selectedUsersIds.Contains))
                    .ToList();
            selectedGroupsIds.UnionWith(groupsToReselect);

            return currentSelectionState;
        }
    }
    
    public Selection ToggleUserSelection(long userId)
        => toggle(userId, selectedUsersIds.Contains, selectUser, deselectUser);

    public Selection ToggleUserGroupSelection(long groupId)
        => toggle(groupId, selectedGroupsIds.Contains, selectGroup, deselectGroup);

    public bool IsGroupSelected(long groupId)
        => selectedGroupsIds.Contains(groupId);

    /// <summary>
    /// Deselects when the id is already selected and selects it otherwise, inside the lock, so the
    /// returned snapshot includes this change.
    /// </summary>
    private Selection toggle(long id, Func<long, bool> contains, Action<long> select, Action<long> deselect)
    {
        lock (threadAccess)
        {
            if (contains(id))
                deselect(id);
            else
                select(id);

            return currentSelectionState;
        }
    }
    
    /// <summary>
    /// Removes the group and unselects its users, except those who also belong to another group
    /// that is still selected. Example: with A={1,2} and B={2,3} both selected, deselecting A
    /// unselects user 1 and keeps users 2 and 3.
    /// </summary>
    private void deselectGroup(long deselectingGroupId)
    {
        selectedGroupsIds.Remove(deselectingGroupId);
        // ToHashSet copies the member set, so the ExceptWith below does not alter the shared
        // lookup.
        var usersToDeselect = usersByGroupId[deselectingGroupId].ToHashSet();
        var groupsInWhichDeselectedGroupUsersBelongTo = usersToDeselect
                                                        .SelectMany(userId => groupsByUserId[userId])
                                                        .Distinct()
                                                        .Where(groupId => groupId != deselectingGroupId)
                                                        .Where(selectedGroupsIds.Contains);
        var usersToPreserveSelected = groupsInWhichDeselectedGroupUsersBelongTo
                                      .SelectMany(groupId => usersByGroupId[groupId])
                                      .Distinct()
                                      .ToList();

        usersToDeselect.ExceptWith(usersToPreserveSelected);
        selectedUsersIds.ExceptWith(usersToDeselect);
    }

    /// <summary>
    /// Selects the group and all of its users, then marks as selected any other group of those
    /// users whose members are now all selected. Example: selecting A={1,2} while user 3 is already
    /// selected also selects B={2,3}.
    /// </summary>
    private void selectGroup(long selectingGroupId)
    {
        selectedGroupsIds.Add(selectingGroupId);
        var userIdsInTheGroup = usersByGroupId[selectingGroupId];
        selectedUsersIds.UnionWith(userIdsInTheGroup);

        var groupsToConsiderSelected = userIdsInTheGroup
                                       .SelectMany(userId => groupsByUserId[userId])
                                       .Distinct()
                                       .Where(groupId => !selectedGroupsIds.Contains(groupId))
                                       .Where(groupId => usersByGroupId[groupId].IsSubsetOf(selectedUsersIds))
                                       .ToList();
        
        selectedGroupsIds.UnionWith(groupsToConsiderSelected);
    }

    /// <summary>
    /// Only the new user's own groups can have become complete, so only those groups are checked.
    /// </summary>
    private void selectUser(long selectingUserId)
    {
        selectedUsersIds.Add(selectingUserId);
        
        var groupsToConsiderSelected = groupsByUserId[selectingUserId]
                                       .Where(groupId => usersByGroupId[groupId].All(selectedUsersIds.Contains))
                                       .ToList();
      
        selectedGroupsIds.UnionWith(groupsToConsiderSelected);
    }

    /// <summary>
    /// No group that contains this user can still be fully selected, so all of them are dropped;
    /// the groups' other users stay selected.
    /// </summary>
    private void deselectUser(long deselectingUserId)
    {
        selectedUsersIds.Remove(deselectingUserId);
        selectedGroupsIds.ExceptWith(groupsByUserId[deselectingUserId]);
    }

    /// <summary>
    /// Copies both sets into immutable snapshots, so later toggles do not change what a caller has
    /// already received.
    /// </summary>
    private Selection currentSelectionState
        => new Selection(
            selectedUsersIds.ToImmutableHashSet(),
            selectedGroupsIds.ToImmutableHashSet()
        );
}
