/*
 * Exposes Name; the client and project networking interfaces inherit it.
 */
namespace Weldeza.Shared.Models.Networking;

public interface IUniqueName
{
	string Name { get; }
}
