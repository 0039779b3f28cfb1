/*
 * Successful outcome carrying a payload fixed at construction; Success is always true.
 */
namespace Weldeza.Shared.Models.Sync
{
    public class SuccessPayloadResult<T> : IActionResult<T>
    {
        public T Payload { get; }

        public bool Success => true;

        public SuccessPayloadResult(T payload)
        {
            Payload = payload;
        }
    }
}
