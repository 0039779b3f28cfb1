namespace Weldeza.Shared
{
    /// <summary>
    /// Why a favorite could not be created.
    /// </summary>
    public enum CreateFavoriteFailure
    {
        MissingDescriptionAndProject,
        AlreadyExists,
        FavoriteRequiresPublicProject,
        ExceededMaximumAmountOfPersonalFavorites,
        ExceededMaximumAmountOfPublicFavorites,
        FeatureNotAvailableOnFreePlan
    }
}
