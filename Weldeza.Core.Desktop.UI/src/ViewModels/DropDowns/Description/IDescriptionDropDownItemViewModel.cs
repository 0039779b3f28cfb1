/*
 * Contract for description drop-down rows; Select defaults to null, so rows that do not define it
 * expose no selection command.
 */
using System;
using Weldeza.Core.Desktop.UI;

namespace Weldeza.Core.Desktop.UI.ViewModels.DropDowns.Description;

public interface IDescriptionDropDownItemViewModel : IEquatable<IDescriptionDropDownItemViewModel>, IFocusableListItemViewModel
{
    RelayCommand? Select => null;
}
