/*
 * Sets an element's Grid row, column and spans from optional arguments, so callers set only the
 * positions they pass.
 */
using System.Windows;
using System.Windows.Controls;
using Weldeza.Shared;

namespace Weldeza.WPF.Extensions
{
    public static class GridExtensions
    {
        public static void SetGridPosition(this UIElement element,
            Option<int> row = default,
            Option<int> col = default,
            Option<int> rowSpan = default,
            Option<int> colSpan = default
        )
        {
            // Each Option that holds a value is written to the matching Grid attached property;
            // options left at their default leave that property as it is.
            row.Match(r => Grid.SetRow(element, r), null);
            col.Match(c => Grid.SetColumn(element, c), null);
            rowSpan.Match(rs => Grid.SetRowSpan(element, rs), null);
            colSpan.Match(cs => Grid.SetColumnSpan(element, cs), null);
        }
    }
}
