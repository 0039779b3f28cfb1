/*
 * Reconciles the stored autotracking rules with the rules pulled from the server in one call to
 * Process. Each local rule is matched to a server rule by comparing its UniqueId with the server
 * rule's Id. A matched rule is overwritten only when a compared field differs. Local rules with no
 * match are removed, and server rules left unmatched are inserted. Server workspace, project, task
 * and tag ids are mapped to local entities through the shared sync cache. Updating or removing a
 * rule also removes its autotracking context rows, and every change is saved by one SaveChanges at
 * the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Models.Networking;
using Weldeza.Storage.EntityFramework.Entities;
using Weldeza.Storage.EntityFramework.Entities.Autotracking;
using Weldeza.Storage.EntityFramework.Entities.TimeEntryContext;
using Weldeza.Storage.Exceptions;

namespace Weldeza.Storage.EntityFramework.Queries.Sync;

internal class AutotrackingRulesPullResponseProcessor
{
    private readonly WeldezaDatabase db;
    private readonly SyncTransientEntitiesCache cache;

    public AutotrackingRulesPullResponseProcessor(WeldezaDatabase db, SyncTransientEntitiesCache cache)
    {
        this.db = db;
        this.cache = cache;
    }

    public void Process(IEnumerable<NetworkingAutotrackingRule> networkingRules)
    {
        // A null argument is treated as an empty list, so every local rule ends up removed.
        networkingRules ??= Array.Empty<NetworkingAutotrackingRule>();

        // Tags and Parameters are loaded eagerly because needToUpdate compares them and updateRule
        // replaces them.
        var localRules = db.AutotrackingRules.Include(r => r.Tags).Include(r => r.Parameters);

        // ToDictionary throws if the server sends two rules with the same Id.
        var remoteRulesMap = networkingRules.ToDictionary(r => r.Id);

        var localRulesNotOnServer = new List<AutotrackingRule>();

        foreach (var localRule in localRules)
        {
            if(!remoteRulesMap.TryGetValue(localRule.UniqueId, out var networkingRule))
            {            
                localRulesNotOnServer.Add(localRule);
                continue;
            }

            // Removing each matched entry leaves only the server rules with no local counterpart,
            // and those are added after the loop.
            remoteRulesMap.Remove(localRule.UniqueId);
            
            if(!needToUpdate(localRule, networkingRule))
                continue;

            updateRule(localRule, networkingRule);
            // Context rows that point at the rule are dropped only when its settings actually
            // changed.
            deleteAutotrackingContextForUpdatedRule(localRule.Id);
        }

        if (localRulesNotOnServer.Any())
        {
            // Unmatched rules are collected during the loop and removed afterwards, together with
            // their context rows.
            db.AutotrackingRules.RemoveRange(localRulesNotOnServer);
            localRulesNotOnServer.ForEach(r => deleteAutotrackingContextForUpdatedRule(r.Id));
        }

        foreach (var rule in remoteRulesMap.Values)
        {
            addRule(rule);
        }

        // Adds, updates and removals stay tracked until this single save.
        db.SaveChanges();
    }

    private void addRule(NetworkingAutotrackingRule networkingRule)
    {
        var entity = new AutotrackingRule
        {
            UniqueId = networkingRule.Id,
            Enabled = networkingRule.Enabled,
            Type = networkingRule.Type,
            Description = networkingRule.Description ?? "",
            ProjectId = getProjectId(networkingRule.ProjectId),
            WorkspaceId = getWorkspaceId(networkingRule.WorkspaceId),
            TaskId = getTaskId(networkingRule.TaskId),
            Tags = cache.GetTagsFromServerIds(networkingRule.TagIds ?? Array.Empty<long>()),
            IsBillable = networkingRule.Billable,
            SkipWhenTimerIsRunning = networkingRule.SkipWhenTimerIsRunning,
            StartWithoutConfirmation = networkingRule.StartWithoutConfirmation,
            Parameters = getParameters(networkingRule)
        };

        db.AutotrackingRules.Add(entity);
    }

    /// <summary>
    /// Drops parameters whose value is null, empty or whitespace and converts each key with
    /// ToPascalCase. The stored rules and the comparison in needToUpdate both use this same
    /// filtered list.
    /// </summary>
    private List<AutotrackingRuleParameter> getParameters(NetworkingAutotrackingRule rule) => rule.Parameters
        .Where(kvp => !string.IsNullOrWhiteSpace(kvp.Value))
        .Select(kvp => new AutotrackingRuleParameter
        {
            Name = kvp.Key.ToPascalCase(),
            Value = kvp.Value
        }).ToList();

    /// <summary>
    /// Type is neither copied here nor compared in needToUpdate, so an existing rule keeps the Type
    /// it was created with.
    /// </summary>
    private void updateRule(AutotrackingRule dbRule, NetworkingAutotrackingRule networkingRule)
    {
        dbRule.Enabled = networkingRule.Enabled;
        dbRule.Description = networkingRule.Description ?? "";
        dbRule.ProjectId = getProjectId(networkingRule.ProjectId);
        dbRule.WorkspaceId = getWorkspaceId(networkingRule.WorkspaceId);
        dbRule.TaskId = getTaskId(networkingRule.TaskId);
        // The whole tag collection is replaced rather than merged.
        dbRule.Tags = cache.GetTagsFromServerIds(networkingRule.TagIds ?? Array.Empty<long>());
        dbRule.IsBillable = networkingRule.Billable;
        dbRule.SkipWhenTimerIsRunning = networkingRule.SkipWhenTimerIsRunning;
        dbRule.StartWithoutConfirmation = networkingRule.StartWithoutConfirmation;
        dbRule.Parameters = getParameters(networkingRule);
    }

    private void deleteAutotrackingContextForUpdatedRule(long ruleId)
    {
        var autotrackingContexts = db.Set<AutotrackingContext>()
            .Where(ac => ac.AutotrackingRuleId == ruleId)
            .ToList();

        if (autotrackingContexts.None())
            return;

        db.Set<AutotrackingContext>().RemoveRange(autotrackingContexts);
    }

    /// <summary>
    /// Server ids go through the same resolvers as updateRule, so an id the cache cannot resolve
    /// compares as null. A null description compares equal to an empty one.
    /// </summary>
    private bool needToUpdate(AutotrackingRule dbRule, NetworkingAutotrackingRule networkingRule)
        => dbRule.Enabled != networkingRule.Enabled ||
            dbRule.WorkspaceId != getWorkspaceId(networkingRule.WorkspaceId) ||
            dbRule.ProjectId != getProjectId(networkingRule.ProjectId) ||
            dbRule.TaskId != getTaskId(networkingRule.TaskId) ||
            !tagsAreEqual(dbRule.Tags, networkingRule.TagIds ?? Array.Empty<long>()) ||
            dbRule.IsBillable != networkingRule.Billable ||
            dbRule.SkipWhenTimerIsRunning != networkingRule.SkipWhenTimerIsRunning ||
            dbRule.StartWithoutConfirmation != networkingRule.StartWithoutConfirmation ||
            !parametersAreEqual(dbRule.Parameters, getParameters(networkingRule)) ||
            dbRule.Description != (networkingRule.Description ?? "");

    /// <summary>
    /// The lists are equal when they hold the same names with the same values, in any order. For
    /// example, {A:1, B:2} and {B:2, A:1} are equal, while {A:1} and {A:2} fail at the value check.
    /// A duplicate name in either list makes ToDictionary throw.
    /// </summary>
    private bool parametersAreEqual(List<AutotrackingRuleParameter> dbParams, List<AutotrackingRuleParameter> networkingParams)
    {
        var dbParamsMap = dbParams.ToDictionary(p => p.Name, p => p.Value);
        var networkingParamsMap = networkingParams.ToDictionary(p => p.Name, p => p.Value);

        if (dbParamsMap.Count != networkingParamsMap.Count)
            return false;

        foreach (var kvp in dbParamsMap)
        {
            if (!networkingParamsMap.TryGetValue(kvp.Key, out var value))
                return false;

            if (kvp.Value != value)
                return false;
        }

        return true;
    }

    private static bool tagsAreEqual(IEnumerable<Tag> tags, IEnumerable<long> tagIds)
        => tags.Where(t => t.ServerId.HasValue).Select(t => t.ServerId.Value).SetEquals(tagIds);

    /// <summary>
    /// Returns null both for a null id and when the cache reports the workspace missing, so the
    /// rule loses that reference instead of failing the sync.
    /// </summary>
    private long? getWorkspaceId(long? serverWorkspaceId)
    {
        try
        {
            return serverWorkspaceId.HasValue
                ? cache.GetWorkspaceLocalId(serverWorkspaceId.Value)
                : null;
        }
        catch (LocalEntityMissingDuringSyncException)
        {
            return null;
        }
    }

    /// <summary>
    /// Same null-on-missing behaviour as getWorkspaceId, applied to projects.
    /// </summary>
    private long? getProjectId(long? serverProjectId)
    {
        try
        {
            return serverProjectId.HasValue
                ? cache.GetProjectLocalId(serverProjectId.Value)
                : null;
        }
        catch (LocalEntityMissingDuringSyncException)
        {
            return null;
        }
    }

    /// <summary>
    /// Same null-on-missing behaviour as getWorkspaceId, applied to tasks.
    /// </summary>
    private long? getTaskId(long? serverTaskId)
    {
        try
        {
            return serverTaskId.HasValue
                ? cache.GetTaskLocalId(serverTaskId.Value)
                : null;
        }
        catch (LocalEntityMissingDuringSyncException)
        {
            return null;
        }
    }
}
