/*
 * Successful outcome with no data; Success is always true.
 */
namespace Weldeza.Shared.Models.Sync
{
    public class SuccessResult<T> : IActionResult<T>
    {
        public bool Success => true;
    }
}
