namespace Weldeza.Shared
{
    /// <summary>
    /// Why a project was not saved: another project of the workspace has its name.
    /// </summary>
    public enum ProjectSaveFailure
    {
        AlreadyExists
    }
}
