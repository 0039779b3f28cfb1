/*
 * Mutable pair of an error code and its fallback text.
 */
namespace Weldeza.Shared.Models.Sync
{
    public class ErrorMessage
    {
        public ErrorCode Code { get; set; }

        public string DefaultMessage { get; set; }
    }
}
