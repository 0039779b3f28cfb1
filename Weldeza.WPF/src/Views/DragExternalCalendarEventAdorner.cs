/*
 * Draws a half-transparent copy of a dragged element over it, ignoring hit tests so mouse input
 * passes through. CenterOffset is minus half the element's size, so a 200×40 element gives (-100,
 * -20); adding it to a point centers the copy on that point.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace Weldeza.WPF.Views;

public class DragExternalCalendarEventAdorner : Adorner
{
    private readonly Brush renderBrush;
    private readonly Rect renderRect;
    private readonly double opacity = 0.5;

    public DragExternalCalendarEventAdorner(UIElement draggedElement)
        : base(draggedElement)
    {
        IsHitTestVisible = false;

        renderBrush = new VisualBrush(draggedElement) { Opacity = opacity };
        renderRect = new Rect(draggedElement.RenderSize);

        CenterOffset = new Point(-renderRect.Width / 2, -renderRect.Height / 2);
    }

    public Point CenterOffset { get; }

    protected override void OnRender(DrawingContext drawingContext)
    {
        drawingContext.DrawRectangle(renderBrush, null, renderRect);
    }
}
