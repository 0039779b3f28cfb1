// Stand-in for SharpVectors' SvgViewbox (package not served here). It draws the <path> elements of
// the SVG resource at Source, each as one GeometryDrawing in Drawings, and nothing else of SVG
// (no shapes, text, transforms or styles). A missing or unreadable resource shows nothing.
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml;
using System.Xml.Linq;

[assembly: System.Windows.Markup.XmlnsDefinition("http://sharpvectors.codeplex.com/svgc/", "SharpVectors.Converters")]

namespace SharpVectors.Converters
{
    public class SvgViewbox : Viewbox
    {
        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register(nameof(Source), typeof(Uri), typeof(SvgViewbox),
                new PropertyMetadata(null, (d, e) => ((SvgViewbox)d).load((Uri)e.NewValue)));

        public Uri Source
        {
            get => (Uri)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public DrawingGroup Drawings { get; private set; }

        private void load(Uri source)
        {
            Drawings = null;
            Child = null;
            if (source is null)
                return;

            try
            {
                using var stream = Application.GetResourceStream(source)?.Stream;
                if (stream is null)
                    return;

                var drawings = new DrawingGroup();
                foreach (var path in XDocument.Load(stream).Descendants().Where(element => element.Name.LocalName == "path"))
                    drawings.Children.Add(toDrawing(path));

                Drawings = drawings;
                Child = new Image { Source = new DrawingImage(drawings) };
            }
            catch (Exception e) when (e is IOException or XmlException or FormatException)
            {
            }
        }

        private static GeometryDrawing toDrawing(XElement path)
        {
            var stroke = (string)path.Attribute("stroke");
            var strokeWidth = stroke is null or "none" ? 0 : double.Parse((string)path.Attribute("stroke-width") ?? "1", System.Globalization.CultureInfo.InvariantCulture);
            return new GeometryDrawing(Brushes.Black, new Pen(Brushes.Black, strokeWidth), Geometry.Parse((string)path.Attribute("d") ?? ""));
        }
    }
}
