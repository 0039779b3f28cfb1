/*
 * Pairs an entity id with the outcome of deleting it, both fixed at construction.
 */
namespace Weldeza.Shared.Models.Sync
{
    public class DeleteActionResult<T> : IEntityActionResult<T>
    {
        public long Id { get; }
        public IActionResult<T> Result { get; }

        public DeleteActionResult(long id, IActionResult<T> result)
        {
            Id = id;
            Result = result;
        }
    }
}
