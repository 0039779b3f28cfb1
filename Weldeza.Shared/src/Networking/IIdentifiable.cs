/*
 * Gives an entity a long Id, which the networking interfaces inherit as a shared member.
 */
namespace Weldeza.Shared.Models.Networking
{
    public interface IIdentifiable
    {
        long Id { get; }
    }
}
