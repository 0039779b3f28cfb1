/*
 * One change to push: its action type plus untyped meta and payload objects.
 */
namespace Weldeza.Shared.Models.Sync;

public interface IPushAction
{
	ActionType Type { get; }
	object Meta { get; }
	object Payload { get; }
}
