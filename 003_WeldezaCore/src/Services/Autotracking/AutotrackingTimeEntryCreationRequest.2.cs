using System;
using System.Collections.Generic;
using Weldeza.Shared;

namespace Weldeza.Core.Services.Autotracking
{
    /// <summary>
    /// Carries one rule's settings into an automatic time entry; a null Duration or ProjectId is
    /// passed through unchanged.
    /// </summary>
    public partial record AutotrackingTimeEntryCreationRequest
    {
    }
}
