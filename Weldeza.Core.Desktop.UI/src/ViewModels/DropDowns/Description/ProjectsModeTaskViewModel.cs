/*
 * Projects-mode task row built from a TaskDropDownDto. It holds a reference to its parent project
 * row, while project id, name and colour are copied from the task itself. Select passes the row to
 * the relay given at construction.
 */
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Weldeza.Core.Desktop.UI;
using Weldeza.Core.Desktop.UI.Extensions;
using Weldeza.Shared.Extensions.Reactive;
using Weldeza.Shared.Models.AutoComplete;

namespace Weldeza.Core.Desktop.UI.ViewModels.DropDowns.Description;

/// <summary>
/// Equality is by task Id and project Id, so two tasks with the same name in different projects stay distinct.
/// </summary>
public class ProjectsModeTaskViewModel : ReactiveObject, IDescriptionDropDownItemViewModel
{
    public long Id { get; }
    public long WorkspaceId { get; }
    public string Name { get; }
    /// <summary>
    /// This is the parent row passed in. ProjectId and the other project fields come from the task
    /// DTO, not from this row.
    /// </summary>
    public ProjectsModeProjectViewModel Project { get; }
    public long ProjectId { get; }
    public string ProjectName { get; }
    public string ProjectColor { get; }
    public bool? ProjectIsBillable { get; }
    public string? ClientName { get; }
        
    public bool IsExpanded { get; set; }
        
    [Reactive]
    public bool IsFocused { get; set; }

    public ProjectsModeTaskViewModel(TaskDropDownDto task, ProjectsModeProjectViewModel projectViewModel, Relay<IDescriptionDropDownItemViewModel> select)
    {
        Id = task.Id;
        WorkspaceId = task.WorkspaceId;
        Name = task.Name;
        Project = projectViewModel;
        ProjectId = task.ProjectId;
        ProjectName = task.ProjectName;
        ProjectColor = task.ProjectColor;
        // A task without a client gets an empty ClientName.
        ClientName = task.Client?.Name ?? "";
        Select = new RelayCommand(() => select.Accept(this));
    }

    /// <summary>
    /// Name is not compared, so a renamed task with the same Id and ProjectId stays equal.
    /// </summary>
    public bool Equals(IDescriptionDropDownItemViewModel other)
        => other is ProjectsModeTaskViewModel task && task.Id == Id && task.ProjectId == ProjectId;
    
    public override bool Equals(object obj)
        => Equals(obj as ProjectsModeTaskViewModel);
    
    /// <summary>
    /// The hash is consistent with the Id-based equality.
    /// </summary>
    public override int GetHashCode() => Id.GetHashCode();
    
    public RelayCommand Select { get; init; }
}
