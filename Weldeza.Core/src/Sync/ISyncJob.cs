/*
 * A sync unit of work, run asynchronously with a cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Weldeza.Core.Sync
{
    public interface ISyncJob
    {
        Task Run(CancellationToken token);
    }
}
