using System.Collections.Generic;
using System.Threading.Tasks;
using Weldeza.Shared.Models;
using Task = System.Threading.Tasks.Task;

namespace Weldeza.Networking.ApiClients
{
    public interface ITimelineActivityApi
    {
        /// <summary>
        /// True when the server took the events.
        /// </summary>
        Task<bool> Post(IEnumerable<TimelineEvent> timelineEvents);

        Task DeleteAll();
    }
}
