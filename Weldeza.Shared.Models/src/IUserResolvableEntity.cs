/*
 * Adds a nullable Accepted flag, which allows true, false or no value.
 */
namespace Weldeza.Shared.Models
{
    public interface IUserResolvableEntity : IEntity
    {
        bool? Accepted { get; }
    }
}
