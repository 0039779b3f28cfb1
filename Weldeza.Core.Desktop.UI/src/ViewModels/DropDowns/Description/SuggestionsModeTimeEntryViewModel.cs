/*
 * Turns a time entry into a suggestion row for the description drop-down, reading its fields once
 * in the constructor. Executing Select passes the row itself to the caller's relay. Equality and
 * the hash both rest on those read-once values.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Weldeza.Core.Desktop.UI;
using static Weldeza.Core.Desktop.UI.Timer.TimeEntryUpdate;
using Weldeza.Shared.Extensions.Reactive;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.AutoComplete;

namespace Weldeza.Core.Desktop.UI.ViewModels.DropDowns.Description;

/// <summary>
/// Equality compares identity, text, project, client, task and tags in order, but not IsBillable.
/// </summary>
public class SuggestionsModeTimeEntryViewModel : ReactiveObject, IDescriptionDropDownItemViewModel
{
    public long Id { get; }
    public long WorkspaceId { get; }
    public string Description { get; }
    public long? ProjectId { get; }
    public string ProjectName { get; }
    public string ProjectColor { get; }
    public bool? ProjectIsBillable { get; }
    public string ClientName { get; }
    public long? TaskId { get; }
    public string TaskName { get; }
    public bool IsBillable { get; }
    public string WorkspaceName { get; }
    public ImmutableList<TagUpdate> Tags { get; }

    public RelayCommand Select { get; init; }

    public bool IsExpanded { get; set; }
        
    /// <summary>
    /// Only IsFocused raises change notifications; IsExpanded is a plain property, so bindings
    /// won't see its changes.
    /// </summary>
    [Reactive]
    public bool IsFocused { get; set; }

    public SuggestionsModeTimeEntryViewModel(
        TimeEntry timeEntry,
        Relay<IDescriptionDropDownItemViewModel> select)
    {
        Id = timeEntry.Id;
        WorkspaceId = timeEntry.WorkspaceId;
        Description = timeEntry.Description;
        ProjectId = timeEntry.ProjectId;
        // With no project, the project and client names and the color stay null; a null on both
        // sides still compares equal.
        ProjectName = timeEntry.Project?.Name;
        ProjectColor = timeEntry.Project?.Color;
        ClientName = timeEntry.Project?.Client?.Name;
        TaskId = timeEntry.TaskId;
        TaskName = timeEntry.Task?.Name;
        IsBillable = timeEntry.IsBillable;
        // Workspace is dereferenced without a null check, so an entry without a workspace throws
        // here.
        WorkspaceName = timeEntry.Workspace.Name;
        // Tags are copied into an immutable list of TagUpdate, so equality sees them in their
        // original order.
        Tags = timeEntry.Tags
            .Select(tag => new TagUpdate(tag.Id, tag.Name))
            .ToImmutableList();
        Select = new RelayCommand(() => select.Accept(this));
    }

    public bool Equals(IDescriptionDropDownItemViewModel other)
    {
        if (other is not SuggestionsModeTimeEntryViewModel timeEntry) return false;
        
        // Of the ids, only Id is compared; project, client and task match by name, so entries with
        // the same Id and names but a different ProjectId count as equal.
        return timeEntry.Id == Id && 
               timeEntry.Description == Description &&
               timeEntry.ProjectName == ProjectName &&
               timeEntry.ProjectColor == ProjectColor &&
               timeEntry.ClientName == ClientName &&
               timeEntry.TaskName == TaskName &&
               timeEntry.Tags.SequenceEqual(Tags);
    }

    /// <summary>
    /// An object of another type casts to null, which the pattern check in the typed overload
    /// rejects, so this returns false instead of throwing.
    /// </summary>
    public override bool Equals(object obj)
        => Equals(obj as SuggestionsModeTimeEntryViewModel);

    /// <summary>
    /// Tags enter the hash only by count, and equal sequences always have equal counts, so the hash
    /// stays consistent with equality; for example, tags [A,B] and [B,A] hash alike but are not
    /// equal.
    /// </summary>
    public override int GetHashCode()
        => HashCode.Combine(Id, Description, ProjectName, ProjectColor, ClientName, TaskName, Tags.Count);
}
