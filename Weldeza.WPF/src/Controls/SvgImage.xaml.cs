/*
 * Displays an SVG resource and recolours every shape in it with one brush. Setting Source loads
 * the file through a pack URI, and the current Brush, black by default, is applied right after.
 * Changing Brush later walks the loaded drawing again. Both callbacks share applyFill, which
 * recurses through nested drawing groups.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SharpVectors.Converters;

namespace Weldeza.WPF.Controls
{
    public partial class SvgImage : UserControl
    {
        /// <summary>
        /// Changing Brush recolours the drawing already loaded, without reloading the source.
        /// </summary>
        public static readonly DependencyProperty BrushProperty =
            DependencyProperty.Register(
                nameof(Brush),
                typeof(Brush),
                typeof(SvgImage),
                new PropertyMetadata(
                    Brushes.Black,
                    onBrushUpdated
                )
            );

        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register(
                nameof(Source),
                typeof(string),
                typeof(SvgImage),
                new PropertyMetadata(
                    null,
                    onSourceUpdated
                )
            );

        public int Size { get; set; }

        public Brush Brush
        {
            get => (Brush) GetValue(BrushProperty);
            set => SetValue(BrushProperty, value);
        }

        public string Source
        {
            get => (string) GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        private static void onSourceUpdated(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var self = (SvgImage) d;

            // A null source is ignored, so clearing Source leaves the previous image on screen.
            if (e.NewValue == null)
                return;

            var source = (string) e.NewValue;

            self.ViewBox.Source = new Uri($"pack://application:,,,/{source}");
            // Loading produces new drawings, so the current brush has to be applied again after
            // every source change.
            applyFill(self.ViewBox.Drawings, self.Brush);
        }

        private static void onBrushUpdated(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var self = (SvgImage) d;

            // If no source has loaded yet, Drawings is null and applyFill returns without doing
            // anything.
            applyFill(self.ViewBox.Drawings, self.Brush);
        }


        public SvgImage()
        {
            InitializeComponent();
        }

        private static void applyFill(DrawingGroup? drawingGroup, Brush brush)
        {
            if (drawingGroup == null)
                return;

            // Only DrawingGroup and GeometryDrawing children are handled; any other drawing type
            // keeps its own colours.
            foreach (var drawing in drawingGroup.Children)
            {
                if (drawing is DrawingGroup group)
                {
                    applyFill(group, brush);
                }
                else if (drawing is GeometryDrawing geometryDrawing)
                {
                    // Fill and outline both take the brush. The pen is rebuilt keeping only its
                    // thickness, so other pen settings from the SVG are not carried over.
                    geometryDrawing.Brush = brush;
                    if (geometryDrawing.Pen != null)
                        geometryDrawing.Pen = new Pen(brush, geometryDrawing.Pen.Thickness);
                }
            }
        }
    }
}
