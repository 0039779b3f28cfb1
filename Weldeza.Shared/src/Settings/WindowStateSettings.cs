/*
 * Remembers a window's position, size and state as optional values and stores them as one
 * pipe-separated string. One constructor takes the values directly and the other parses that
 * string; ToString writes top, left, width, height and state in that order, leaving a field empty
 * when it has no value. The parsing constructor hands the pieces to its setters in that same
 * order.
 */
using Weldeza.Shared.Extensions;

namespace Weldeza.Shared.Models.Settings
{
    public class WindowStateSettings
    {
        public static WindowStateSettings Default => new(string.Empty);
        public Option<int> Left { get; private set; }
        public Option<int> Top { get; private set; }
        public Option<int> Width { get; private set; }
        public Option<int> Height { get; private set; }
        public Option<WindowState> State { get; private set; }
        public bool HasValue { get; private set; }

        public WindowStateSettings(
            Option<int> left = default,
            Option<int> top = default,
            Option<int> width = default,
            Option<int> height = default,
            Option<WindowState> state = default)
        {
            // HasValue is true if any single field is set.
            HasValue = top.HasValue || left.HasValue || width.HasValue || height.HasValue || state.HasValue;
            Top = top;
            Left = left;
            Width = width;
            Height = height;
            State = state;
        }

        public WindowStateSettings(string storedValue)
        {
            // Here any non-empty text sets HasValue, even when every field turns out empty, as
            // with "||||".
            HasValue = !string.IsNullOrEmpty(storedValue);

            if (!HasValue)
                return;

            storedValue.SplitAssign("|",
                top => Top = ParseSizeOrPosition(top),
                left => Left = ParseSizeOrPosition(left),
                width => Width = ParseSizeOrPosition(width),
                height => Height = ParseSizeOrPosition(height),
                state => State = ParseState(state));
        }

        public override string ToString()
            => $"{Serialize(Top)}|{Serialize(Left)}|{Serialize(Width)}|{Serialize(Height)}|{Serialize(State)}";

        /// <summary>
        /// Parses as a double and truncates toward zero, so "120.7" becomes 120; non-numeric text
        /// throws.
        /// </summary>
        private static Option<int> ParseSizeOrPosition(string stringValue)
            => string.IsNullOrWhiteSpace(stringValue)
                ? Option.None
                : (int)double.Parse(stringValue);

        /// <summary>
        /// Blank text means no state; text that names no WindowState member throws.
        /// </summary>
        private static Option<WindowState> ParseState(string stringValue)
            => string.IsNullOrWhiteSpace(stringValue)
                ? Option.None
                : System.Enum.Parse<WindowState>(stringValue);

        /// <summary>
        /// Writes the value's default text form, or an empty string for None.
        /// </summary>
        private static string Serialize<T>(Option<T> option)
            => option.Match(value => $"{value}", () => string.Empty);
    }
}
