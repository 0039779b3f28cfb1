/*
 * Holds the goal editor's input: a workspace id and an optional goal, where null means creating
 * one.
 */
using Weldeza.Shared.Models;

namespace Weldeza.Core.Desktop.UI.ViewModels;

public record EditGoalViewModelInput(long WorkspaceId, Goal? GoalToEdit)
{
    public static EditGoalViewModelInput Create(long workspaceId)
        => new(workspaceId, null);

    /// <summary>
    /// Takes the workspace id from the goal itself, so the two always match.
    /// </summary>
    public static EditGoalViewModelInput Edit(Goal goalToEdit)
        => new(goalToEdit.WorkspaceId, goalToEdit);
}
