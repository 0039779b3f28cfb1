/*
 * Moves keyboard focus through an immutable list of focusable view models, wrapping at either end
 * and skipping items whose CanFocus is false. FindNextItemToFocus picks an index,
 * UpdateFocusedItem clears IsFocused at the old index and sets it at the new one, and
 * FocusNextItemIfPossible chains the two for group lists. RestoreFocusOrDefault carries focus over
 * when a group list is replaced, falling back to the first focusable group.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using Weldeza.Core.Desktop.UI.DropDowns;

namespace Weldeza.Core.Desktop.UI
{
    public interface IFocusableListItemViewModel
    {
        bool IsFocused { get; set; }
        /// <summary>
        /// Default interface member: implementers that don't override it are always focusable.
        /// </summary>
        bool CanFocus => true;
    }

    public static class FocusableListItemViewModelExtensions
    {
        public static int? FindNextItemToFocus<T>(this IImmutableList<T> items, DropDownKeyboardOperation operation, int currentIndex)
            where T : IFocusableListItemViewModel
        {
            if (operation == DropDownKeyboardOperation.Down)
            {
                // Checks up to items.Count positions after currentIndex, ending on currentIndex
                // itself, so the current item is kept only when no other can focus. Example: Count
                // 4 and currentIndex 3 check 4, 5, 6, 7, which become 0, 1, 2, 3. An empty list
                // skips the loop and yields null.
                for (var i = currentIndex + 1; i <= currentIndex + items.Count; i++)
                {
                    var normalized = i % items.Count;
                    if (items[normalized].CanFocus)
                    {
                        return normalized;
                    }
                }

                return null;
            }

            if (operation == DropDownKeyboardOperation.Up)
            {
                for (var i = currentIndex - 1; i >= currentIndex - items.Count; i--)
                {
                    // Adding Count keeps the remainder non-negative: with Count 4 and currentIndex
                    // 0, i = -1 maps to 3.
                    var normalized = (i + items.Count) % items.Count;
                    if (items[normalized].CanFocus)
                    {
                        return normalized;
                    }
                }

                return null;
            }

            // Any operation other than Up or Down throws.
            throw new InvalidOperationException("Invalid keyboard operation type.");
        }

        public static void UpdateFocusedItem<T>(this IImmutableList<T> items, int? previousIndex, int? newIndex)
            where T : class, IFocusableListItemViewModel
        {
            if (previousIndex != null)
            {
                items[previousIndex.Value].IsFocused = false;
            }

            if (newIndex != null)
            {
                items[newIndex.Value].IsFocused = true;
            }
        }

        public static int? FocusNextItemIfPossible(this IImmutableList<IGroupViewModel> items, int? currentIndex, DropDownKeyboardOperation operation)
        {
            if (!items.Any()) return null;

            // With nothing focused, the search always goes Down from the last index, which wraps
            // to 0, so the first focusable item wins whatever direction was asked for.
            var indexToFocus = items.FindNextItemToFocus(currentIndex != null ? operation : DropDownKeyboardOperation.Down, currentIndex ?? items.Count - 1);
            items.UpdateFocusedItem(currentIndex, indexToFocus);

            return indexToFocus;
        }

        public static int? RestoreFocusOrDefault(this IImmutableList<IGroupViewModel> newItems, IImmutableList<IGroupViewModel> oldItems)
        {
            var previousGroupsSet = new System.Collections.Generic.HashSet<IGroupViewModel>(oldItems);
            var focusedItemIndex = 0;
            var indexToFocusInNewItems = -1;
            foreach (var newItem in newItems)
            {
                // TryGetValue hands back the old instance that the set considers equal, so the
                // focus flag moves from the old object to the new one. If several new items match,
                // the last one's index wins.
                if (previousGroupsSet.TryGetValue(newItem, out var oldItem) && oldItem.IsFocused)
                {
                    newItem.IsFocused = oldItem.IsFocused;
                    indexToFocusInNewItems = focusedItemIndex;
                }
                focusedItemIndex++;
            }
            // When no focused old item survives, focus falls to the first focusable new item, or
            // null if there is none.
            return indexToFocusInNewItems != -1 ? indexToFocusInNewItems : FocusNextItemIfPossible(newItems, null, DropDownKeyboardOperation.Down);
        }
    }
}
