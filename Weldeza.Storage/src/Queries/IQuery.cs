namespace Weldeza.Storage.Queries
{
    /// <summary>
    /// Deferred database operation. Every typed use in this layer has T as a Task.
    /// </summary>
    public interface IQuery<T>
    {
        T Execute();
    }

    /// <summary>
    /// A query that hands back only the task of its completion.
    /// </summary>
    public interface IQuery : IQuery<System.Threading.Tasks.Task>
    {
    }
}
