namespace Weldeza.Shared
{
    /// <summary>
    /// Why a favorite was not created.
    /// </summary>
    public enum CreateFavoriteFailure
    {
        EmptyFavorite,
        PublicFavoriteWithPrivateProject,
        ExceededMaxNumberOfAllowedPersonalFavorites,
        ExceededMaxNumberOfAllowedFavorites,
        FavoriteAlreadyExists,
        FeatureNotAvailableOnFreePlan
    }
}
