namespace Weldeza.Shared
{
    public enum ProjectSaveFailure
    {
        AlreadyExists
    }
}
