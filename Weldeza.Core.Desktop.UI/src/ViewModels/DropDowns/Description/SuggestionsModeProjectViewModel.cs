/*
 * Suggestions-mode project row that copies display fields from a ProjectDropDownDto and keeps the
 * task count so the view can show a collapsed marker. Select passes the row to the relay, and
 * Expand is the command supplied by the creator. Equality and hashing use the same five fields.
 */
using System;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Weldeza.Core.Desktop.UI;
using Weldeza.Core.Desktop.UI.Extensions;
using Weldeza.Shared.Extensions.Reactive;
using Weldeza.Shared.Models.AutoComplete;

namespace Weldeza.Core.Desktop.UI.ViewModels.DropDowns.Description;

public class SuggestionsModeProjectViewModel : ReactiveObject, IDescriptionDropDownItemViewModel
{
    public long Id { get; }
    public long WorkspaceId { get; }
    public string ProjectName { get; }
    public string ProjectColor { get; }
    public string ClientName { get; }
    public string WorkspaceName { get; }
    public bool IsBillable { get; }
    public int TasksCount { get; }
    public string TasksCountString { get; }

    /// <summary>
    /// True only for a collapsed row with tasks: 3 tasks and not expanded gives true, while an
    /// expanded row or one with 0 tasks gives false.
    /// </summary>
    public bool HasCollapsedTasks => !IsExpanded && TasksCount > 0;

    public RelayCommand Select { get; init; }
    /// <summary>
    /// Stored as given and takes a long parameter; this class does not bind it to its own Id.
    /// </summary>
    public RelayCommand<long> Expand { get; init; }

    public bool IsExpanded { get; set; }
        
    [Reactive]
    public bool IsFocused { get; set; }

    public SuggestionsModeProjectViewModel(ProjectDropDownDto project, Relay<IDescriptionDropDownItemViewModel> select, RelayCommand<long> expand)
    {
        Id = project.Id;
        WorkspaceId = project.Workspace.Id;
        ProjectName = project.Name;
        ProjectColor = project.Color;
        // There is no empty-string fallback here: without a client, ClientName is null, and two
        // null names compare equal.
        ClientName = project.Client?.Name;
        WorkspaceName = project.Workspace.Name;
        // A null billable flag becomes false.
        IsBillable = project.IsBillable ?? default;
        Select = new RelayCommand(() => select.Accept(this));
        Expand = expand;
        TasksCount = project.Tasks.Count;
        TasksCountString = project.GetTaskCountString();
    }

    public bool Equals(IDescriptionDropDownItemViewModel other)
    {
        if (other is not SuggestionsModeProjectViewModel project) return false;
        
        return project.Id == Id && 
               project.ProjectName == ProjectName &&
               project.ProjectColor == ProjectColor &&
               project.ClientName == ClientName &&
               project.IsBillable == IsBillable;
    }

    public override bool Equals(object obj)
        => Equals(obj as SuggestionsModeProjectViewModel);

    public override int GetHashCode() => HashCode.Combine(Id, ProjectName, ProjectColor, ClientName, IsBillable);
}
