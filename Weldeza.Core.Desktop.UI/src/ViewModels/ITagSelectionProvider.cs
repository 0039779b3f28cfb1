/*
 * Pairs a tags dropdown view model with tags keyed by long id.
 */
using System.Collections.Immutable;
using Weldeza.Core.Desktop.UI.DropDowns.Tags;

namespace Weldeza.Core.Desktop.UI.ViewModels
{
    public interface ITagSelectionProvider
    {
        TagsDropDownViewModel TagsDropDown { get; }

        ImmutableDictionary<long, string> Tags { get; }
    }
}
