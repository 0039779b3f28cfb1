using System.Collections.Generic;
using System.Linq;
using Weldeza.Core.Desktop.UI.TimeEntryGrouping;

namespace Weldeza.Core.Desktop.UI.TimeEntryGrouping
{
    /// <summary>
    /// Helpers that turn grouped data into one flat row list: each header is followed by its child
    /// rows when expanded.
    /// </summary>
    public static class GroupExtensions
    {
        /// <summary>
        /// Maps a paired group items to single view models and determines whether to expand a group with their subitems.
        /// </summary>
        /// <param name="groupItems">The items to be displayed in TableView.GroupedItems design pattern</param>
        /// <param name="createGroupItem">Map group key to a view model item.</param>
        /// <param name="isExpanded">Test for expansion. Resulting ViewModel is as parameter and changing the value of IsExpanded</param>
        /// <param name="createSubGroupItems">If expanded, Map subitem items to single view models.</param>
        /// <typeparam name="TKey">The resulting IGroupViewModel key</typeparam>
        /// <typeparam name="TElement">The subitem model type</typeparam>
        /// <returns>Sequence of IGroupViewModel, where the first item is the required group header and subitems goes behind the expanded group.</returns>
        public static IEnumerable<IGroupViewModel> FlattenGroup<TKey, TElement>(
            this IGrouping<TKey, TElement> groupItems,
            System.Func<IGrouping<TKey, TElement>, IGroupViewModel> createGroupItem,
            System.Func<IGroupViewModel, bool> isExpanded,
            System.Func<IEnumerable<TElement>, IEnumerable<IGroupViewModel>> createSubGroupItems
        )
        {
            // IsExpanded is set before the header is yielded, so isExpanded sees the new header
            // and the caller receives it already marked.
            var group = createGroupItem(groupItems);
            group.IsExpanded = isExpanded(group);
            yield return group;

            // Children are produced only for an expanded header; a collapsed group yields just the
            // header.
            if (group.IsExpanded)
            {
                foreach (var subItem in createSubGroupItems(groupItems))
                    yield return subItem;
            }
        }

        /// <summary>
        /// Variant for a single parent item; the sub-item factory receives the built header rather
        /// than the raw elements.
        /// </summary>
        public static IEnumerable<IGroupViewModel> FlattenGroup<TItem, TParentViewModelItem>(
            this TItem parentItem,
            System.Func<TItem, TParentViewModelItem> createGroupItem,
            System.Func<bool> isExpanded,
            System.Func<TParentViewModelItem, IEnumerable<IGroupViewModel>> createSubGroupItems
        )
            where TParentViewModelItem : IGroupViewModel
        {
            var group = createGroupItem(parentItem);
            group.IsExpanded = isExpanded();
            yield return group;

            if (group.IsExpanded)
            {
                foreach (var subItem in createSubGroupItems(group))
                    yield return subItem;
            }
        }

        /// <summary>
        /// Rows belong together when two day headers are equal, a day header matches an entry row's
        /// start date, or two entry rows match by their own rule; any other combination is false.
        /// </summary>
        public static bool IsFromSameGroup(this IGroupViewModel group, IGroupViewModel otherGroup)
            => group switch
            {
                TimeEntryByDateGroupViewModel dayGroup when otherGroup is TimeEntryByDateGroupViewModel =>
                    group.Equals(otherGroup),
                TimeEntryByDateGroupViewModel dayGroup when otherGroup is TimeEntryByPropertiesGroupViewModel propertiesGroup =>
                    dayGroup.IsFromSameGroup(propertiesGroup),
                TimeEntryByPropertiesGroupViewModel propertiesGroup when otherGroup is TimeEntryByDateGroupViewModel dayGroup =>
                    dayGroup.IsFromSameGroup(propertiesGroup),
                TimeEntryByPropertiesGroupViewModel propertiesGroup when otherGroup is TimeEntryByPropertiesGroupViewModel otherTimeEntryByPropertiesGroupViewModel =>
                    propertiesGroup.IsFromSameGroup(otherTimeEntryByPropertiesGroupViewModel),
                _ => false
            };
 
        /// <summary>
        /// Compares only the calendar date of the entry start, so the time of day never matters.
        /// </summary>
        public static bool IsFromSameGroup(this TimeEntryByDateGroupViewModel dayGroup, TimeEntryByPropertiesGroupViewModel propertiesGroup)
            => dayGroup.Date == propertiesGroup.Start.Date;
    }
}
