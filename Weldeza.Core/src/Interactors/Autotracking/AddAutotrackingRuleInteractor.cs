/*
 * Adds one autotracking rule by reading the stored rules, appending the new rule, and passing the
 * full list to the update-rules interactor. Going through that interactor means the database and
 * the autotracking service both receive the new list.
 */
using System;
using System.Threading.Tasks;
using Weldeza.Storage.Queries;
using Weldeza.Shared.Logging;
using Weldeza.Shared.Models.Autotracking;
using System.Collections.Immutable;

namespace Weldeza.Core.Interactors.Autotracking;

internal class AddAutotrackingRuleInteractor : InteractorBase<Task>
{
    private readonly IAutotrackingInteractorFactory autotrackingInteractorFactory;
    private readonly IDatabaseQueryFactory databaseQueryFactory;
    private readonly AutotrackingRule rule;

    public AddAutotrackingRuleInteractor(
        ILog log,
        IAutotrackingInteractorFactory autotrackingInteractorFactory,
        IDatabaseQueryFactory databaseQueryFactory,
        AutotrackingRule rule)
        : base(log)
    {
        this.autotrackingInteractorFactory = autotrackingInteractorFactory;
        this.databaseQueryFactory = databaseQueryFactory;
        this.rule = rule;
    }

    protected override async Task ExecuteInteractor()
    {
        var existingRules = await databaseQueryFactory.Autotracking.GetAutotrackingRules().Execute();
        // No check is made for an equal rule already present, so adding the same rule twice yields
        // both copies in the list.
        var updatedRules = existingRules.Add(rule);
        await autotrackingInteractorFactory.UpdateAutotrackingRules(updatedRules).Execute();
    }
}
