/*
 * A named group of user accounts; its member list is a mutable List even though the record itself
 * is immutable.
 */
using System.Collections.Generic;

namespace Weldeza.Shared.Models
{
    public record UserAccountGroup(long Id, string Name, List<UserAccount> Users);
}
