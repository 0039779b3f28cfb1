/*
 * Describes the vertical span swept by a drag, in the same form whichever direction the drag goes.
 */
using System;

namespace Weldeza.Core.Desktop.UI.Models;

public record DragActionPositioning(double OriginVerticalOffset, double CurrentVerticalOffset)
{
    /// <summary>
    /// For example, origin 200 and current 150 give Top 150 and Height 50.
    /// </summary>
    public double Top => Math.Min(CurrentVerticalOffset, OriginVerticalOffset);

    public double Height => Math.Abs(CurrentVerticalOffset - OriginVerticalOffset);
}
