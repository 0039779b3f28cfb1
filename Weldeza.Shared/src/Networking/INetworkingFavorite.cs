/*
 * Favorite as exchanged with the server, with identity, deletion, change time, workspace and
 * optional project and task, plus settable description, billing, visibility, tags, rank and
 * permissions.
 */
using System.Collections.Generic;

namespace Weldeza.Shared.Models.Networking
{
    public interface INetworkingFavorite : IIdentifiable, IDeletable, ILastChangedDatable, IWorkspaceRelated, IProjectRelated
    {
        string Description { get; set; }

        bool IsBillable { get; set; }

        bool IsPublic { get; set; }

        IEnumerable<long> TagIds { get; set; }

        int Rank { get; set; }

        FavoritePermission[] Permissions { get; set; }
    }
}
