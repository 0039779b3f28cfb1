/*
 * Shows a drag-to-create tooltip as the adorner's only visual child, sharing the adorned element's
 * data context. Each arrange pass and each mouse move on the adorner places it horizontally
 * centered 5 pixels above the cursor. For a 120×30 tooltip with the mouse at (300, 200), the
 * rectangle is (240, 165, 120, 30).
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Weldeza.WPF.Controls;

namespace Weldeza.WPF.Views;

public class DragToCreateTooltipAdorner : Adorner
{
    private readonly DragToCreateTooltip tooltip;
    private readonly VisualCollection visualCollection;

    public DragToCreateTooltipAdorner(FrameworkElement adornedElement)
        : base(adornedElement)
    {
        MouseMove += onMouseMove;

        tooltip = new DragToCreateTooltip
        {
            DataContext = adornedElement.DataContext
        };

        // Creating the collection with this adorner as parent attaches the tooltip to the visual
        // tree; the two overrides at the end expose it for rendering.
        visualCollection = new VisualCollection(this) { tooltip };
    }

    private void onMouseMove(object sender, MouseEventArgs e)
    {
        updateTooltipPosition();
    }

    /// <summary>
    /// Repositions the tooltip during layout as well, so it is placed even before any mouse move.
    /// </summary>
    protected override Size ArrangeOverride(Size finalSize)
    {
        updateTooltipPosition();
        return base.ArrangeOverride(finalSize);
    }

    private void updateTooltipPosition()
    {
        var position = getTooltipPosition();
        tooltip.Arrange(position);
    }

    private Rect getTooltipPosition()
    {
        // Uses ActualWidth and ActualHeight, which are only meaningful after the tooltip has been
        // measured.
        var tooltipXOffset = tooltip.ActualWidth / 2;
        var tooltipYOffset = tooltip.ActualHeight + 5;
        var tooltipPosition = Mouse.GetPosition(AdornedElement) -
                              new Vector(tooltipXOffset, tooltipYOffset);

        return new Rect(
            tooltipPosition.X,
            tooltipPosition.Y,
            tooltip.ActualWidth,
            tooltip.ActualHeight
        );
    }

    protected override int VisualChildrenCount => visualCollection.Count;

    protected override Visual GetVisualChild(int index)
        => visualCollection[index];
}
