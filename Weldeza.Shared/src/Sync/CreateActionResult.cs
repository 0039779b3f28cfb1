/*
 * Pairs an entity id with the outcome of creating it, both fixed at construction.
 */
namespace Weldeza.Shared.Models.Sync
{
    public class CreateActionResult<T> : IEntityActionResult<T>
    {
        public long Id { get; }

        public IActionResult<T> Result { get; }

        public CreateActionResult(long id, IActionResult<T> result)
        {
            Id = id;
            Result = result;
        }
    }
}
