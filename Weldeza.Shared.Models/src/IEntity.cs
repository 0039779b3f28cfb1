/*
 * The base contract for models: each one exposes a long Id.
 */
namespace Weldeza.Shared.Models
{
    public interface IEntity
    {
        long Id { get; }
    }
}
