/*
 * Saves a complete set of autotracking rules to the database. It then hands the autotracking
 * service the rules that the database query returns, so the service works from what was stored.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Weldeza.Core.Services;
using Weldeza.Storage.Queries;
using Weldeza.Shared.Logging;
using Weldeza.Shared.Models.Autotracking;

namespace Weldeza.Core.Interactors.Autotracking;

internal class UpdateAutotrackingRulesInteractor : InteractorBase<Task>
{
    private readonly IAutotrackingService autotrackingService;
    private readonly IDatabaseQueryFactory databaseQueryFactory;
    private readonly IEnumerable<AutotrackingRule> rules;

    public UpdateAutotrackingRulesInteractor(
        ILog log,
        IAutotrackingService autotrackingService,
        IDatabaseQueryFactory databaseQueryFactory,
        IEnumerable<AutotrackingRule> rules)
        : base(log)
    {
        this.autotrackingService = autotrackingService;
        this.databaseQueryFactory = databaseQueryFactory;
        this.rules = rules;
    }

    protected override async Task ExecuteInteractor()
    {
        var updatedRules = await databaseQueryFactory.Autotracking.UpdateAutotrackingRules(rules).Execute();
        // This runs only after the database write completes. If the write throws, the service
        // keeps its previous rules.
        autotrackingService.UpdateRules(updatedRules);
    }
}
