/*
 * Failed outcome: Success is always false, and the ErrorMessage is settable afterwards.
 */
namespace Weldeza.Shared.Models.Sync
{
    public class ErrorResult<T> : IActionResult<T>
    {
        public ErrorMessage ErrorMessage { get; set; }

        public bool Success => false;

        public ErrorResult(ErrorMessage error)
        {
            ErrorMessage = error;
        }
    }
}
