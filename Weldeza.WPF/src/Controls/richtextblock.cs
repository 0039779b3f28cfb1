/*
 * A TextBlock whose content comes from the FormattedText dependency property, which holds either a
 * span collection or plain text. Each change runs onChange, which turns the value into a span
 * collection, with plain text going through RichTextBlockSpanCollection.From. It then replaces
 * every inline with one Run per span, applying bold, italic and colour. The default value is an
 * empty span collection, so a new block has no runs.
 */
using Weldeza.Core.Desktop.UI.ControlHelpers;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Weldeza.Shared;

namespace Weldeza.WPF.Controls
{
    public class RichTextBlock : TextBlock
    {
        public static readonly DependencyProperty FormattedTextProperty = DependencyProperty.Register(
            nameof(FormattedText),
            typeof(Either<RichTextBlockSpanCollection, string>),
            typeof(RichTextBlock),
            new PropertyMetadata(
                Either<RichTextBlockSpanCollection, string>.WithLeft(RichTextBlockSpanCollection.Empty),
                onChange)
        );

        public Either<RichTextBlockSpanCollection, string> FormattedText
        {
            get => (Either<RichTextBlockSpanCollection, string>)GetValue(FormattedTextProperty);
            set => SetValue(FormattedTextProperty, value);
        }

        private static void onChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var textBlock = d as RichTextBlock;
            // Both a raw string and the Either wrapper are normalised to spans, and any other
            // value type throws InvalidOperationException.
            var seed = e.NewValue switch 
            {
                string text => RichTextBlockSpanCollection.From(text),
                Either<RichTextBlockSpanCollection, string> textOrSpans => textOrSpans.Match(
                    spans => spans,
                    text => RichTextBlockSpanCollection.From(text)
                ),
                _ => throw new System.InvalidOperationException("FormattedText property has invalid input type.")
            };
            
            textBlock.applySpans(seed);
        }

        private void applySpans(RichTextBlockSpanCollection spanCollection)
        {
            // Clearing first stops the runs from piling up across successive FormattedText
            // changes.
            Inlines.Clear();
            Inlines.AddRange(convertToRuns(spanCollection));
        }

        private IEnumerable<Run> convertToRuns(RichTextBlockSpanCollection spanCollection)
        {
            foreach (var span in spanCollection)
            {
                // Each run copies the block's current Foreground, so a later Foreground change
                // does not recolour existing runs until FormattedText changes again.
                var run = new Run(span.Text)
                {
                    Foreground = Foreground
                };

                if (span.Bold)
                {
                    run.FontWeight = FontWeights.Bold;
                }

                if (span.Italic)
                {
                    run.FontStyle = FontStyles.Italic;
                }

                if (span.Color != null)
                {
                    // Accepts colour strings such as "#FF0000" or named colours, and a string it
                    // cannot parse throws here, during inline creation.
                    var colorCode = ColorConverter.ConvertFromString(span.Color);
                    run.Foreground = new SolidColorBrush((System.Windows.Media.Color)colorCode);
                }

                // The runs are yielded lazily, so they are built only as Inlines.AddRange
                // enumerates them.
                yield return run;
            }
        }
    } 
}
