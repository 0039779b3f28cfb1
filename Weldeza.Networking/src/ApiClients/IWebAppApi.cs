using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Weldeza.Shared.Models;

namespace Weldeza.Networking.ApiClients
{
    public interface IWebAppApi
    {
        /// <summary>
        /// A link that signs the user in to the web app once.
        /// </summary>
        Task<string> GetUrl(WebAppDestination destination);

        /// <summary>
        /// Built here without a request; the ids are server ids.
        /// </summary>
        string GetDetailedReportsUrl(long workspaceServerId, DateTime from, DateTime to, bool? billable,
            IEnumerable<long> projectServerIds, IEnumerable<long> tagServerIds);
    }
}
