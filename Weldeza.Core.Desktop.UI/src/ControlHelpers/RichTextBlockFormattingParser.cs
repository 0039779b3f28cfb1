/*
 * Turns text with bracket tags such as [b], [i] and [c=#hex] into a flat list of styled spans. The
 * text is escaped, the tags are rewritten as XML elements under a root element, and an XmlReader
 * walks the result. While it walks, a stack holds the style in effect. Each opening tag pushes a
 * copy of the top style with one flag or color changed, each closing tag pops it, and each text
 * node becomes a span in the top style. All of this runs inside the constructor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using System.Text.RegularExpressions;
using System.Xml;

namespace Weldeza.Core.Desktop.UI.ControlHelpers
{
    public class RichTextBlockFormattingParser
    {
        private readonly string xml;
        /// <summary>
        /// Matches [c=#...] with 3 to 8 hex digits and captures the color, # included. Other
        /// [c=...] forms stay as literal text.
        /// </summary>
        private const string colorTagRegex = @"\[c=(?<color>#([0-9A-Fa-f]{3,8}))]";
        private readonly Stack<RichTextBlockSpan> formattings = new Stack<RichTextBlockSpan>();
        public RichTextBlockSpanCollection SpanCollection { get; } = new RichTextBlockSpanCollection();

        public RichTextBlockFormattingParser(string text)
        {
            xml = normalizeToXml(text);
            SpanCollection.AddRange(parse());
        }

        private static string normalizeToXml(string text)
        {
            // Escaping first turns <, >, & and quotes in the input into entities, so only the
            // rewritten bracket tags become elements. Square brackets are left as they are.
            text = SecurityElement.Escape(text);
            // Example: '[b]Hi [c=#f00]x[/c][/b]' becomes '<b>Hi <c value="#f00">x</c></b>', which
            // parse turns into 'Hi ' in bold and 'x' in bold with color #f00.
            var formatted = Regex.Replace(text, colorTagRegex, "<c value=\"${color}\">")
                .Replace("[/c]", "</c>")
                .Replace("[b]", "<b>").Replace("[/b]", "</b>")
                .Replace("[i]", "<i>").Replace("[/i]", "</i>");
            // The root element gives the reader a single top element and pushes the base style,
            // which has no color and no bold or italic.
            return $"<root>{formatted}</root>";
        }

        private IEnumerable<RichTextBlockSpan> parse()
        {
            using (var reader = XmlReader.Create(new StringReader(xml)))
            {
                while (reader.Read())
                {
                    // Mismatched tags, such as [b] without [/b], leave the XML malformed, and
                    // XmlReader throws while the constructor enumerates this sequence.
                    if (reader.NodeType == XmlNodeType.Element)
                        pushFormattingOntoStack(reader);

                    else if (reader.NodeType == XmlNodeType.EndElement)
                        formattings.Pop();

                    else if (reader.NodeType == XmlNodeType.Text || reader.NodeType == XmlNodeType.Whitespace
                             || reader.NodeType == XmlNodeType.SignificantWhitespace)
                        yield return formattings.Peek() with { Text = reader.Value };
                }
            }
        }

        private void pushFormattingOntoStack(XmlReader reader)
        {
            if (reader.Name == "root")
                formattings.Push(new RichTextBlockSpan(null));

            else if (reader.Name == "b")
                setFormatting(f => f with { Bold = true });

            else if (reader.Name == "i")
                setFormatting(f => f with { Italic = true });

            else if (reader.Name == "c")
                setFormatting(f => f with { Color = reader.GetAttribute("value") });
        }

        /// <summary>
        /// The new style is derived from the current top of the stack, so nested tags combine. For
        /// example, [b][i]x[/i][/b] yields x in both bold and italic.
        /// </summary>
        private void setFormatting(Func<RichTextBlockSpan, RichTextBlockSpan> updateFormatting)
            => formattings.Push(updateFormatting(formattings.Peek()));
    }

    /// <summary>
    /// Text is null only in the base style held on the stack. Spans yielded by parse carry the
    /// reader's text value.
    /// </summary>
    public record RichTextBlockSpan(string Text, string Color = null, bool Bold = false, bool Italic = false);

    public class RichTextBlockSpanCollection : IEnumerable<RichTextBlockSpan>
    {
        public static RichTextBlockSpanCollection Empty = new RichTextBlockSpanCollection();

        private readonly List<RichTextBlockSpan> spans = new List<RichTextBlockSpan>();

        /// <summary>
        /// Add and AddRange return the collection itself so calls can be chained.
        /// </summary>
        public RichTextBlockSpanCollection Add(RichTextBlockSpan span)
        {
            spans.Add(span);
            return this;
        }

        public RichTextBlockSpanCollection AddRange(IEnumerable<RichTextBlockSpan> spans)
        {
            this.spans.AddRange(spans);
            return this;
        }

        /// <summary>
        /// Runs the whole parse on text and returns the resulting spans.
        /// </summary>
        public static RichTextBlockSpanCollection From(string text)
            => new RichTextBlockFormattingParser(text).SpanCollection;

        public IEnumerator<RichTextBlockSpan> GetEnumerator()
            => spans.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            => spans.GetEnumerator();
    }
}
