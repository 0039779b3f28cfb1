/*
 * Marks types that can point at a project and a task; both ids are nullable.
 */
namespace Weldeza.Shared.Models
{
    public interface IProjectRelated
    {
        long? ProjectId { get; }

        long? TaskId { get; }
    }
}
