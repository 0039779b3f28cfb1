/*
 * Selectable item in the time-entry sharing drop-down whose identity is its set of user server
 * ids. Running Toggle hands the item to the owner's callback. IsChecked and IsFocused are woven by
 * Fody to raise change notifications for the view.
 */
using System;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Weldeza.Core.Desktop.UI;
using Weldeza.Core.Desktop.UI.DropDowns;
using Weldeza.Core.Desktop.UI.DropDowns.Shared;
using Weldeza.Shared.Extensions;

namespace Weldeza.Core.Desktop.UI.DropDowns.TimeEntrySharing;

public class TimeEntrySharingDropDownItemViewModel : ReactiveObject, ITimeEntrySharingDropDownItemViewModel
{
    protected int HashCode { get; init; }

    public long[] UserServerIds { get; protected init; }

    public string? Name { get; protected init; }

    [Reactive] 
    public bool IsChecked { get; set; }

    [Reactive] 
    public bool IsFocused { get; set; }

    public int Index { get; }
        
    public RelayCommand? Toggle { get; private set; }

    public TimeEntrySharingDropDownItemViewModel(string? name, int index, bool isChecked, Action<TimeEntrySharingDropDownItemViewModel> select)
    {
        Name = name;
        Index = index;
        IsChecked = isChecked;
        // The item does not flip IsChecked itself; the callback supplied by the owner decides what
        // changes.
        Toggle = new RelayCommand(() => select.Invoke(this));
    }

    public override bool Equals(object obj)
        => Equals(obj as IDropDownItemViewModel);

    /// <summary>
    /// Both sides must have the same runtime type, so a derived instance never equals a base one
    /// with the same ids; a null other gives false.
    /// </summary>
    public bool Equals(IDropDownItemViewModel? other)
        => GetType() == other?.GetType()
              && other is TimeEntrySharingDropDownItemViewModel otherItem
           && UserServerIds.SetEquals(otherItem.UserServerIds);

    /// <summary>
    /// Whoever initializes HashCode must give items with equal UserServerIds the same value.
    /// </summary>
    public override int GetHashCode()
        => HashCode;
}
