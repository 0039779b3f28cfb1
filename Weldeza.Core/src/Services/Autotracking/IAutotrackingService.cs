/*
 * Public contract of the autotracking service, including replacing its whole rule set.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Reactive;
using System.Threading.Tasks;
using Weldeza.Shared;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Autotracking;
using Weldeza.Shared.Extensions.Reactive;

namespace Weldeza.Core.Services
{
    public partial interface IAutotrackingService
    {
        /// <summary>
        /// The implementation replaces the entire list and rebuilds the modules from its enabled
        /// rules.
        /// </summary>
        void UpdateRules(IEnumerable<AutotrackingRule> updatedRules);
    }
}
