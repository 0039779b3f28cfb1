/*
 * Carries the name of the feature an event came from.
 */
namespace Weldeza.Shared.Models.Networking
{
    public record EventMetadata(string OriginFeature);
}
