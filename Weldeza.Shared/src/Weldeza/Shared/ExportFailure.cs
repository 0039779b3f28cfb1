namespace Weldeza.Shared
{
    public enum ExportFailure
    {
        UnknownError
    }
}
