/*
 * Pairs an entity id with the result of the action pushed for it.
 */
namespace Weldeza.Shared.Models.Sync;

public interface IEntityActionResult<out T>
{
	long Id { get; }
	IActionResult<T> Result { get; }
}
