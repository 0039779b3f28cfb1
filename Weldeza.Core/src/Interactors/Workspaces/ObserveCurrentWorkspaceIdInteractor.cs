/*
 * Supplies a ReplaySubject of the current workspace id that buffers only the latest value. Late
 * subscribers therefore receive the most recent id. The subject is kept in the shared interactor
 * state.
 */
using System.Reactive.Subjects;
using Weldeza.Shared.Logging;

namespace Weldeza.Core.Interactors.Workspaces
{
    internal class ObserveCurrentWorkspaceIdInteractor : CachedStateInteractor<ReplaySubject<long>>
    {
        public ObserveCurrentWorkspaceIdInteractor(
            ILog log,
            ISharedInteractorState<ReplaySubject<long>> state)
            : base(log, state)
        {
        }

        protected override ReplaySubject<long> ExecuteCached()
            => new ReplaySubject<long>(1);
    }
}
