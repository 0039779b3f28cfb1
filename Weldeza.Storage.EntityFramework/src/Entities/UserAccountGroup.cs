/*
 * Entity for a named group of user accounts with a server id, linked to its member users and to
 * its workspaces.
 */
using System.Collections.Generic;

namespace Weldeza.Storage.EntityFramework.Entities;

internal class UserAccountGroup : IEntity
{
    public long Id { get; set; }
    public long ServerId { get; set; }
    public string Name { get; set; }

    public List<UserAccount> Users { get; set; } = [];

    public List<Workspace> Workspaces { get; set; } = [];
}
