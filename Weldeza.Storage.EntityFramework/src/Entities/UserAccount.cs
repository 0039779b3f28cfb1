/*
 * Entity for a user known by server id, name and email, linked to the workspaces it belongs to.
 */
using System.Collections.Generic;

namespace Weldeza.Storage.EntityFramework.Entities;

internal class UserAccount : IEntity
{
    public long Id { get; set; }
    public long ServerId { get; set; }
    public string Name { get; set; }
    public string Email { get; set; }

    public List<Workspace> Workspaces { get; set; } = [];
}
