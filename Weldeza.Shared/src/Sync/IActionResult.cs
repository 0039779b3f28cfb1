/*
 * Success flag for one pushed action; the out T allows covariant assignment.
 */
namespace Weldeza.Shared.Models.Sync;

public interface IActionResult<out T>
{
	bool Success { get; }
}
