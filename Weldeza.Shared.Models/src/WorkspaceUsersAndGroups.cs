/*
 * The users and groups of one workspace. Each read of Empty builds a new instance that wraps two
 * empty lists.
 */
using System.Collections.Immutable;

namespace Weldeza.Shared.Models
{
    public record WorkspaceUsersAndGroups(ImmutableList<UserAccount> Users, ImmutableList<UserAccountGroup> Groups)
    {
        public static WorkspaceUsersAndGroups Empty => new WorkspaceUsersAndGroups(ImmutableList.Create<UserAccount>(), ImmutableList.Create<UserAccountGroup>());
    }
}
