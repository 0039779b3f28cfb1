using System;

namespace Weldeza.Core.Desktop.UI.DropDowns.Shared;

/// <summary>
/// A row of a drop-down's result list; rows compare by what they stand for, not by instance.
/// </summary>
public interface IDropDownItemViewModel : IEquatable<IDropDownItemViewModel>
{
}
