/*
 * A Task interactor that also exposes a nullable SyncErrorType Error.
 */
using System.Threading.Tasks;
using Weldeza.Shared.Analytics.Sync;

namespace Weldeza.Core.Interactors;

public interface IErrorAwareSyncInteractor : IInteractor<Task>
{
    SyncErrorType? Error { get; }
}
