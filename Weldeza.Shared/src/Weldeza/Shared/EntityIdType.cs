namespace Weldeza.Shared
{
    /// <summary>
    /// Whether an id is the local database id or the id the server assigned.
    /// </summary>
    public enum EntityIdType
    {
        Local,
        Server
    }
}
