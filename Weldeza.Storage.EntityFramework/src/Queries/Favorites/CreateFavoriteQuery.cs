/*
 * Checks a favorite request, then stores it as a new favorite marked for sync and returns it
 * mapped to the shared model. The checks run in a fixed order: empty content, a public favorite
 * pointing at a private project, the personal or public limit, then a duplicate of an existing
 * favorite. The first check that fails returns its failure, and nothing is saved. Tags are loaded
 * from the database by id before the duplicate check, because that check compares tag sets.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Weldeza.Shared;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.DTO;
using Weldeza.Storage.EntityFramework.Mappings;
using Weldeza.Storage.EntityFramework.Models;

namespace Weldeza.Storage.EntityFramework.Queries.Favorites;

internal sealed class CreateFavoriteQuery : DbQuery<Result<Favorite, CreateFavoriteFailure>>
{
    private readonly CreateFavoriteDto favoriteDto;
    /// <summary>
    /// Supplies the At timestamp for the new entity.
    /// </summary>
    private readonly CurrentTimeProvider getCurrentTime;

    public CreateFavoriteQuery(DbQueryContext context, CurrentTimeProvider currentTimeProvider, CreateFavoriteDto favorite)
        : base(context)
    {
        getCurrentTime = currentTimeProvider;
        favoriteDto = favorite;
    }

    protected override Result<Favorite, CreateFavoriteFailure> ExecuteQuery()
    {
        // A favorite needs a non-blank description or a project, so a task or tags alone are
        // rejected before the database is touched.
        if (string.IsNullOrWhiteSpace(favoriteDto.Description) && !favoriteDto.ProjectId.HasValue)
            return CreateFavoriteFailure.EmptyFavorite;

        using var db = CreateDbContext();

        if (isPublicFavoriteWithPrivateProject(db))
            return CreateFavoriteFailure.PublicFavoriteWithPrivateProject;

        // Only one of the two limits applies, and IsPublic chooses which one.
        if (!favoriteDto.IsPublic && isPersonalFavoritesLimitExceeded(db))
            return CreateFavoriteFailure.ExceededMaxNumberOfAllowedPersonalFavorites;

        if (favoriteDto.IsPublic && isPublicFavoritesLimitExceeded(db, favoriteDto.WorkspaceId))
            return CreateFavoriteFailure.ExceededMaxNumberOfAllowedFavorites;

        var favoriteEntity = new Weldeza.Storage.EntityFramework.Entities.Favorite
        {
            Description = favoriteDto.Description,
            ProjectId = favoriteDto.ProjectId,
            TaskId = favoriteDto.TaskId,
            WorkspaceId = favoriteDto.WorkspaceId,
            IsBillable = favoriteDto.IsBillable,
            IsPublic = favoriteDto.IsPublic,
            At = getCurrentTime(),
            SyncStatus = SyncStatus.SyncNeeded,
        };

        // Null tag ids mean no tags. Ids with no matching tag are dropped, so the stored tag set
        // can be smaller than the request.
        var tagsIds = favoriteDto.TagsIds ?? Enumerable.Empty<long>();
        var tags = db.Tags.Where(tag => tagsIds.Contains(tag.Id));
        favoriteEntity.Tags.AddRange(tags);

        if (favoriteAlreadyExists(db, favoriteEntity))
            return CreateFavoriteFailure.FavoriteAlreadyExists;

        db.Favorites.Add(favoriteEntity);
        db.SaveChanges();

        //Fetch the Workspace so it can be used in ToFavorite()
        db.Entry(favoriteEntity)
            .Reference(c => c.Workspace)
            .Load();

        return favoriteEntity.ProjectTo<Favorite>();
    }

    private bool isPublicFavoriteWithPrivateProject(WeldezaDatabase db)
    {
        // Only a public favorite with a project can fail here. A project id that is not found also
        // gives false.
        if (!favoriteDto.ProjectId.HasValue || !favoriteDto.IsPublic)
            return false;

        var project = db.Projects.FirstOrDefault(p => p.Id == favoriteDto.ProjectId);
        return project?.IsPrivate ?? false;
    }

    private static bool favoriteAlreadyExists(WeldezaDatabase db, Weldeza.Storage.EntityFramework.Entities.Favorite favorite)
    {
        var matchingTagsIds = favorite.Tags.Select(t => t.Id).ToHashSet();

        // Scalar fields are filtered in the database, then tag sets are compared in memory after
        // AsEnumerable. For example, new tags {1, 2} match a stored favorite with {2, 1} but not
        // one with {1, 2, 3}.
        return db.Favorites.Include(f => f.Tags)
            .Where(matches(favorite))
            .AsEnumerable()
            .Any(hasMatchingTags(matchingTagsIds));
    }

    /// <summary>
    /// Deleted favorites are left out, so a favorite equal to a deleted one can be created again.
    /// </summary>
    private static Expression<Func<Weldeza.Storage.EntityFramework.Entities.Favorite, bool>> matches(Weldeza.Storage.EntityFramework.Entities.Favorite favorite)
        => dbFavorite =>
            !dbFavorite.IsDeleted &&
            dbFavorite.Description == favorite.Description &&
            dbFavorite.ProjectId == favorite.ProjectId &&
            dbFavorite.TaskId == favorite.TaskId &&
            dbFavorite.WorkspaceId == favorite.WorkspaceId &&
            dbFavorite.IsBillable == favorite.IsBillable &&
            dbFavorite.IsPublic == favorite.IsPublic;

    private static Func<Weldeza.Storage.EntityFramework.Entities.Favorite, bool> hasMatchingTags(HashSet<long> matchingTagsIds)
        => favorite => matchingTagsIds.SetEquals(favorite.Tags.Select(tag => tag.Id));

    private static bool isPublicFavoritesLimitExceeded(WeldezaDatabase db, long workspaceId)
    {
        var numberOfFavoritesForWorkspace = db.Favorites
            .Count(favorite => !favorite.IsDeleted && favorite.IsPublic && favorite.WorkspaceId == workspaceId);

        // With 10 public favorites in the workspace the limit is reached. With 9, the new one is
        // allowed and makes 10.
        return numberOfFavoritesForWorkspace >= 10;
    }

    private static bool isPersonalFavoritesLimitExceeded(WeldezaDatabase db)
    {
        // Counts non-deleted personal favorites with no workspace filter.
        var numberOfFavoritesForWorkspace = db.Favorites
                                              .Count(favorite => !favorite.IsDeleted && !favorite.IsPublic);

        return numberOfFavoritesForWorkspace >= 10;
    }
}
