/*
 * Imports autotracking rules given as DTOs and saves them together with the rules already stored.
 * Each DTO's workspace, project and task names are resolved to stored entities. ExecuteQuery loads
 * the current rules and runs the save through a context bound to the immediate scheduler, so both
 * run within this query's turn. Each DTO becomes a rule with id -1. A name that is blank or
 * matches nothing leaves the matching id null.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Concurrency;
using System.Threading.Tasks;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Models.Autotracking;
using Weldeza.Shared.Models.DTO;
using Weldeza.Storage.EntityFramework.Entities;
using Weldeza.Storage.Queries;
using Task = Weldeza.Storage.EntityFramework.Entities.Task;

namespace Weldeza.Storage.EntityFramework.Queries
{
    internal class ImportAutotrackingRulesQuery : DbQuery<ImmutableList<AutotrackingRule>>
    {
        private readonly IEnumerable<AutotrackingRuleDto> rules;

        public ImportAutotrackingRulesQuery(
            DbQueryContext context,
            IEnumerable<AutotrackingRuleDto> rules)
            : base(context)
        {
            this.rules = rules;
        }

        protected override ImmutableList<AutotrackingRule> ExecuteQuery()
        {
            using var db = CreateDbContext();
            // The rules are read and saved by queries run at once on this thread, in this query's
            // turn (DbQueryContext.Exclusive): queued, they would wait for the turn this one holds.
            var inThisTurn = new DbQueryContext(CreateDbContext, ImmediateScheduler.Instance, Log);

            // Waits synchronously for the existing rules, because ExecuteQuery itself is
            // synchronous and needs them before it can save.
            var existingRules = new GetAutotrackingRulesQuery(inThisTurn)
                .Execute()
                .ConfigureAwait(false)
                .GetAwaiter()
                .GetResult();
            
            var newRules = new List<AutotrackingRule>();
            
            foreach (var rule in rules)
            {
                // The lookups chain: the project is searched only within the workspace when one
                // was found, and the task only within a found project.
                var workspace = getWorkspace(db, rule.WorkspaceName);
                var project = getProject(db, rule.ProjectName, workspace);
                var task = getTask(db, rule.TaskName, project);
                var newRule = convertToAutotrackingRule(rule, workspace, project, task);
                
                newRules.Add(newRule);
            }
            
            // With no DTOs, or an empty sequence, nothing is written and the loaded rules come
            // back unchanged.
            if (!newRules.Any())
                return existingRules;
            
            // The update query is given every rule, the existing ones first and then the imported
            // ones in input order.
            IEnumerable<AutotrackingRule> allRules = existingRules.Concat(newRules);
            
            return new UpdateAutotrackingRulesQuery(inThisTurn, allRules)
                .Execute()
                .ConfigureAwait(false)
                .GetAwaiter()
                .GetResult();
        }

        private static AutotrackingRule convertToAutotrackingRule(AutotrackingRuleDto ruleDto, Workspace workspace, Project project, Task task)
        {
            // Every imported rule is created with id -1, whereas stored rules carry their database
            // id. The parameter string is parsed into key=value pairs by
            // ValueConversions.ToDictionary.
            var result = AutotrackingRulesFactory.Create(ruleDto.Type, -1, ruleDto.Parameters.ToDictionary());

            result.Enabled = ruleDto.Enabled;
            result.Description = ruleDto.Description;
            result.WorkspaceId = workspace?.Id;
            result.ProjectId = project?.Id;
            result.TaskId = task?.Id;
            result.StartWithoutConfirmation = ruleDto.StartWithoutConfirmation;
            result.SkipWhenTimerIsRunning = ruleDto.SkipWhenTimerIsRunning;

            return result;
        }

        private static Workspace getWorkspace(WeldezaDatabase db, string workspaceName)
        {
            if (string.IsNullOrWhiteSpace(workspaceName))
                return null;
            
            // Names are matched exactly; when several workspaces share a name, the first match is
            // taken.
            return db.Workspaces.FirstOrDefault(p => p.Name == workspaceName);
        }
        
        private static Project getProject(WeldezaDatabase db, string projectName, Workspace workspace)
        {
            if (string.IsNullOrWhiteSpace(projectName))
                return null;

            var projects = db.Projects.Where(p => p.Name == projectName);
            // With no resolved workspace, the project is matched by name across all workspaces.
            if (workspace != null)
                projects = projects.Where(p => p.WorkspaceId == workspace.Id);
                
            return projects.FirstOrDefault();
        }
        
        private static Task getTask(WeldezaDatabase db, string taskName, Project project)
        {
            // A task is looked up only inside its project, so a task name whose project can't be
            // resolved yields no task.
            if (string.IsNullOrWhiteSpace(taskName) || project == null)
                return null;
            
            return db.Tasks.FirstOrDefault(t => t.Name == taskName && t.ProjectId == project.Id);
        }
    }
}
