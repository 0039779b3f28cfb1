namespace Weldeza.Storage.Queries
{
    /// <summary>
    /// Deferred database operation. Every typed use in this layer has T as a Task.
    /// </summary>
    public interface IQuery<T>
    {
        T Execute();
    }
}
