/*
 * Shared base for queries that read autotracking rules. RetrieveRulesFromDatabase eagerly loads
 * each rule entity with its parameters, workspace, project and client, task and tags. It then maps
 * each entity into a domain rule that AutotrackingRulesFactory builds from the entity's type, id
 * and parameters. The caller creates and disposes the database context.
 */
using System.Collections.Immutable;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Weldeza.Shared.Models.Autotracking;
using AutotrackingRuleEntity = Weldeza.Storage.EntityFramework.Entities.Autotracking.AutotrackingRule;

namespace Weldeza.Storage.EntityFramework.Queries
{
    internal abstract class RetrieveAutotrackingRulesFromDatabaseQuery : DbQuery<ImmutableList<AutotrackingRule>>
    {
        protected RetrieveAutotrackingRulesFromDatabaseQuery(DbQueryContext context)
            : base(context)
        {
        }

        protected ImmutableList<AutotrackingRule> RetrieveRulesFromDatabase(WeldezaDatabase db)
            => db.AutotrackingRules
                .Include(ar => ar.Parameters)
                .Include(ar => ar.Workspace)
                .Include(ar => ar.Project.Client)
                .Include(ar => ar.Task)
                .Include(ar => ar.Tags)
                .AsEnumerable()
                .Select(normalizeRule)
                .ToImmutableList();

        private static AutotrackingRule normalizeRule(AutotrackingRuleEntity dbRule)
        {
            // Parameter names must be unique within a rule, since a duplicate name makes
            // ToDictionary throw.
            var parameters = dbRule.Parameters.ToDictionary(p => p.Name, p => p.Value);
            var result = AutotrackingRulesFactory.Create(dbRule.Type, dbRule.Id, parameters);

            result.Enabled = dbRule.Enabled;
            result.Description = dbRule.Description;
            result.WorkspaceId = dbRule.WorkspaceId;
            // Names, color and client come from the included navigations and stay null when the
            // rule has no such link.
            result.WorkspaceName = dbRule.Workspace?.Name;
            result.ProjectId = dbRule.ProjectId;
            result.ProjectName = dbRule.Project?.Name;
            result.ProjectColor = dbRule.Project?.Color;
            result.TaskId = dbRule.TaskId;
            result.TaskName = dbRule.Task?.Name;
            result.ClientName = dbRule.Project?.Client?.Name;
            // Only the tag ids are kept, taken from the included Tags collection.
            result.TagsIds = dbRule.Tags.Select(t => t.Id).ToImmutableList();
            result.IsBillable = dbRule.IsBillable;
            result.StartWithoutConfirmation = dbRule.StartWithoutConfirmation;
            result.SkipWhenTimerIsRunning = dbRule.SkipWhenTimerIsRunning;

            return result;
        }
    }
}
