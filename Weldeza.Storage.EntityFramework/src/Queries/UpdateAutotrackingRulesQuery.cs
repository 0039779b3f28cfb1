/*
 * Makes the stored autotracking rules match the given list, then reads the resulting rules back.
 * Input rules with an Id above zero update stored rows in place, and input rules with an Id of
 * zero or below are inserted. Stored rules whose Id is not in the update set are deleted.
 * Autotracking context rows tied to updated rules are also removed. All changes are staged, saved
 * with one SaveChanges and committed inside a multi-save transaction before the rules are read
 * back. Tags are fetched once into a dictionary shared by the add and update paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Immutable;
using Microsoft.EntityFrameworkCore;
using Weldeza.Shared.Models.Autotracking;
using Weldeza.Storage.EntityFramework.Entities.Autotracking;
using Weldeza.Storage.EntityFramework.Entities.TimeEntryContext;
using Tag = Weldeza.Storage.EntityFramework.Entities.Tag;
using AutotrackingRule = Weldeza.Shared.Models.Autotracking.AutotrackingRule;
using AutotrackingContext = Weldeza.Storage.EntityFramework.Entities.TimeEntryContext.AutotrackingContext;

namespace Weldeza.Storage.EntityFramework.Queries
{
    internal sealed class UpdateAutotrackingRulesQuery : RetrieveAutotrackingRulesFromDatabaseQuery
    {
        private readonly IEnumerable<AutotrackingRule> rules;
        
        public UpdateAutotrackingRulesQuery(DbQueryContext context, IEnumerable<AutotrackingRule> rules)
            : base(context)
        {
            this.rules = rules;
        }

        protected override ImmutableList<AutotrackingRule> ExecuteQuery()
        {
            using (var db = CreateDbContext())
            {
                // The commit follows a completed update, so if updating throws, the exception
                // leaves ExecuteQuery before CommitMultiSaveTransaction runs.
                db.StartMultiSaveTransaction();

                updateAutotrackingRules(db);

                db.CommitMultiSaveTransaction();

                return RetrieveRulesFromDatabase(db);
            }
        }

        private void updateAutotrackingRules(WeldezaDatabase db)
        {
            // Parameters and Tags are included so each tracked rule carries its current
            // collections when updateRule replaces them.
            var dbRules = db.AutotrackingRules
                            .Include(r => r.Parameters)
                            .Include(r => r.Tags)
                            .ToList();

            // For input ids [3, 0, 7], the update set is [3, 7]. A stored rule 5 is then deleted,
            // and the rule with id 0 is added as new.
            var idsOfRulesToUpdate = rules.Where(r => r.Id > 0)
                                          .Select(r => r.Id)
                                          .ToList();

            var tags = getTagsFromRules(db);

            // Deletion is staged before the updates and additions. Nothing reaches the database
            // until the single SaveChanges below.
            deleteRules(db, dbRules, idsOfRulesToUpdate);
            updateRules(db, dbRules, idsOfRulesToUpdate, tags);
            deleteAutotrackingContextForUpdatedRules(db, idsOfRulesToUpdate);
            addRules(db, tags);

            db.SaveChanges();
        }

        private void addRules(WeldezaDatabase db, Dictionary<long, Tag> tags)
        {
            var newRules = rules.Where(r => r.Id <= 0).ToList();
             
            newRules.ForEach(rule => addRule(db, rule, tags));
        }

        private void updateRules(WeldezaDatabase db, List<Entities.Autotracking.AutotrackingRule> dbRules, List<long> idsOfRulesToUpdate, Dictionary<long, Tag> tags)
        {
            var rulesToUpdate = rules.Where(r => idsOfRulesToUpdate.Contains(r.Id)).ToList();
            rulesToUpdate.ForEach(r => updateRule(db, dbRules, r, tags));
        }

        private void deleteRules(WeldezaDatabase db, List<Entities.Autotracking.AutotrackingRule> dbRules, List<long> idsOfRulesToUpdate)
        {
            // An empty input list leaves the update set empty, so every stored rule is removed.
            var rulesToDelete = dbRules.Where(r => !idsOfRulesToUpdate.Contains(r.Id)).ToList();
            db.AutotrackingRules.RemoveRange(rulesToDelete);
        }

        private void deleteAutotrackingContextForUpdatedRules(WeldezaDatabase db, List<long> idsOfRulesToUpdate)
        {
            // Only context rows of updated rules are handled here. Rows of deleted rules are not
            // selected by this query.
            var autotrackingContextToDeleteDueToBeingUpdated = db.Set<AutotrackingContext>()
                                                                 .Where(ac => idsOfRulesToUpdate.Contains(ac.AutotrackingRuleId))
                                                                 .ToList();

            if (autotrackingContextToDeleteDueToBeingUpdated.Any())
                db.Set<AutotrackingContext>().RemoveRange(autotrackingContextToDeleteDueToBeingUpdated);
        }

        private void addRule(WeldezaDatabase db, AutotrackingRule rule, Dictionary<long, Tag> tags)
        {
            var databaseRule = new Entities.Autotracking.AutotrackingRule
            {
                UniqueId = Guid.NewGuid(),
                Enabled = rule.Enabled,
                Type = rule.Type,
                Description = rule.Description ?? "",
                WorkspaceId = rule.WorkspaceId,
                ProjectId = rule.ProjectId,
                TaskId = rule.TaskId,
                Tags = rule.TagsIds.Select(id => tags[id]).ToList(),
                IsBillable = rule.IsBillable,
                SkipWhenTimerIsRunning = rule.SkipWhenTimerIsRunning,
                StartWithoutConfirmation = rule.StartWithoutConfirmation,
                Parameters = new List<AutotrackingRuleParameter>()
            };

            updateParameters(databaseRule.Parameters, rule);
            
            db.AutotrackingRules.Add(databaseRule);
        }
        
        private void updateRule(WeldezaDatabase db, List<Entities.Autotracking.AutotrackingRule> dbRules, AutotrackingRule rule, Dictionary<long, Tag> tags)
        {
            // An input Id above zero with no stored row throws. The exception propagates before
            // SaveChanges, so none of the staged changes are saved.
            var dbRule = dbRules.FirstOrDefault(r => r.Id == rule.Id);
            if (dbRule == null) throw new InvalidOperationException("Trying to update a rule that's not in the database.");

            dbRule.Enabled = rule.Enabled;
            dbRule.Description = rule.Description ?? "";
            dbRule.WorkspaceId = rule.WorkspaceId;
            dbRule.ProjectId = rule.ProjectId;
            dbRule.TaskId = rule.TaskId;
            // The tag list is replaced wholesale rather than merged with the stored one.
            dbRule.Tags = rule.TagsIds.Select(id => tags[id]).ToList();
            dbRule.IsBillable = rule.IsBillable;
            dbRule.SkipWhenTimerIsRunning = rule.SkipWhenTimerIsRunning;
            dbRule.StartWithoutConfirmation = rule.StartWithoutConfirmation;

            // Parameters are rebuilt from scratch each update, so a parameter the rule no longer
            // produces, such as a cleared Duration, disappears.
            dbRule.Parameters = new List<AutotrackingRuleParameter>();
            updateParameters(dbRule.Parameters, rule);
        }

        private void updateParameters(List<AutotrackingRuleParameter> parameters, AutotrackingRule rule)
        {
            switch (rule)
            {
                case AtSpecificTimeRule atRule:
                    addParameter(parameters, nameof(AtSpecificTimeRule.WeekDays), atRule.WeekDays);
                    // Time of day is stored as whole seconds with the fraction truncated, so 09:30
                    // becomes 34200.
                    addParameter(parameters, nameof(AtSpecificTimeRule.TimeOfDay), (int)atRule.TimeOfDay.TotalSeconds);

                    // A null Duration adds no parameter, and a present one is stored in whole
                    // seconds like TimeOfDay.
                    if (atRule.Duration is TimeSpan duration)
                        addParameter(parameters, nameof(AtSpecificTimeRule.Duration), (int)duration.TotalSeconds);
                    break;

                case AppTitleKeywordRule appRule:
                    addParameter(parameters, nameof(AppTitleKeywordRule.Keyword), appRule.Keyword);
                    addParameter(parameters, nameof(AppTitleKeywordRule.KeywordMode), appRule.KeywordMode);
                    break;
                
                default:
                    throw new InvalidOperationException("Unrecognized rule type.");
            }
        }
        
        private void addParameter<T>(List<AutotrackingRuleParameter> parameters, string name, T value)
        {
            parameters.Add(new AutotrackingRuleParameter
            {
                Name = name,
                Value = value?.ToString()
            });
        }

        private Dictionary<long, Tag> getTagsFromRules(WeldezaDatabase db)
        {
            // tagIds stays a deferred sequence over every input rule, and Contains uses it as the
            // filter for the single tag query.
            var tagIds = rules.SelectMany(r => r.TagsIds);
            return db.Tags.Where(t => tagIds.Contains(t.Id)).ToDictionary(t => t.Id);
        }
    }
}
