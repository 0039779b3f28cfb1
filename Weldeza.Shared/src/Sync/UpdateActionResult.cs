/*
 * Pairs an entity id with the outcome of updating it, both fixed at construction.
 */
namespace Weldeza.Shared.Models.Sync
{
    public class UpdateActionResult<T> : IEntityActionResult<T>
    {
        public long Id { get; }

        public IActionResult<T> Result { get; }

        public UpdateActionResult(long id, IActionResult<T> result)
        {
            Id = id;
            Result = result;
        }
    }
}
