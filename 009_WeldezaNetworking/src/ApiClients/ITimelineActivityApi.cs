using System.Collections.Generic;
using System.Threading.Tasks;
using Weldeza.Shared.Models;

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
