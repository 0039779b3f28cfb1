/*
 * Projects-mode project row built from a ProjectDropDownDto. The constructor copies the fields the
 * view shows, and Select passes the row to the relay. Equality compares Id, Name, Color,
 * task-count text and IsBillable, so a refreshed list with identical data yields equal rows.
 */
using System;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Weldeza.Core.Desktop.UI;
using Weldeza.Core.Desktop.UI.Extensions;
using Weldeza.Shared.Extensions.Reactive;
using Weldeza.Shared.Models.AutoComplete;

namespace Weldeza.Core.Desktop.UI.ViewModels.DropDowns.Description;

public class ProjectsModeProjectViewModel : ReactiveObject, IDescriptionDropDownItemViewModel
{
    public long Id { get; }
    public long WorkspaceId { get; }
    public string Name { get; }
    public string Color { get; }
    public string TasksCount { get; }
    public string? ClientName { get; }
    public string WorkspaceName { get; }
    public bool? IsBillable { get; }

    public bool IsExpanded { get; set; }
        
    [Reactive]
    public bool IsFocused { get; set; }

    public ProjectsModeProjectViewModel(ProjectDropDownDto project, Relay<IDescriptionDropDownItemViewModel> select)
    {
        Id = project.Id;
        // Workspace is dereferenced here, so a project without a workspace throws.
        WorkspaceId = project.Workspace.Id;
        Name = project.Name;
        Color = project.Color;
        IsBillable = project.IsBillable;
        // A project without a client gets an empty ClientName rather than null.
        ClientName = project.Client?.Name ?? "";
        TasksCount = project.GetTaskCountString();
        ClientName = project.Client?.Name ?? "";
        WorkspaceName = project.Workspace.Name;
        Select = new RelayCommand(() => select.Accept(this));
    }

    public bool Equals(IDescriptionDropDownItemViewModel other)
    {
        if(other is not ProjectsModeProjectViewModel project) return false;
        
        // ClientName, WorkspaceName and WorkspaceId are not compared, so renaming only the client
        // keeps the row equal.
        return project.Id == Id && 
               project.Name == Name && 
               project.Color == Color && 
               project.TasksCount == TasksCount &&
               project.IsBillable == IsBillable;
    }
    
    public override bool Equals(object obj)
        => Equals(obj as ProjectsModeProjectViewModel);
    
    /// <summary>
    /// IsBillable is left out of the hash; equal rows still hash alike because every hashed field
    /// is also compared.
    /// </summary>
    public override int GetHashCode() => HashCode.Combine(Id, Name, Color, TasksCount);
    
    public RelayCommand Select { get; init; }
}
