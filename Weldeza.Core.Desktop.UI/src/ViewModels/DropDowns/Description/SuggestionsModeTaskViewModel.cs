/*
 * Suggestions-mode task row that copies task, project, client and workspace fields from a
 * TaskDropDownDto. Select passes the row to the relay given at construction.
 */
using System;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Weldeza.Core.Desktop.UI;
using Weldeza.Shared.Extensions.Reactive;
using Weldeza.Shared.Models.AutoComplete;

namespace Weldeza.Core.Desktop.UI.ViewModels.DropDowns.Description;

public class SuggestionsModeTaskViewModel : ReactiveObject, IDescriptionDropDownItemViewModel
{
    public long Id { get; }
    public long WorkspaceId { get; }
    public string TaskName { get; }
    public long ProjectId { get; }
    public string ProjectName { get; }
    public string ProjectColor { get; }
    public bool? ProjectIsBillable { get; }
    public string ClientName { get; }
    public string WorkspaceName { get; }
    public bool IsBillable { get; }

    public RelayCommand Select { get; init; }
    
    [Reactive]
    public bool IsFocused { get; set; }

    public SuggestionsModeTaskViewModel(TaskDropDownDto task, Relay<IDescriptionDropDownItemViewModel> select)
    {
        Id = task.Id;
        WorkspaceId = task.WorkspaceId;
        WorkspaceName = task.WorkspaceName;
        TaskName = task.Name;
        ProjectId = task.ProjectId;
        ProjectName = task.ProjectName;
        ProjectColor = task.ProjectColor;
        // A missing client gives an empty ClientName.
        ClientName = task.Client?.Name ?? "";
        // A null IsBillable becomes false, so unknown and non-billable tasks compare equal.
        IsBillable = task.IsBillable ?? default;
        Select = new RelayCommand(() => select.Accept(this));
    }

    public bool Equals(IDescriptionDropDownItemViewModel other)
    {
        if (other is not SuggestionsModeTaskViewModel task) return false;
        
        // ClientName and the workspace fields are not compared; the hash combines exactly the
        // compared fields, which keeps it consistent with equality.
        return task.Id == Id && 
               task.TaskName == TaskName &&
               task.ProjectName == ProjectName &&
               task.ProjectColor == ProjectColor &&
               task.IsBillable == IsBillable;
    }

    public override bool Equals(object obj)
        => Equals(obj as SuggestionsModeTaskViewModel);

    public override int GetHashCode() => HashCode.Combine(Id, TaskName, ProjectName, ProjectColor, IsBillable);
}
