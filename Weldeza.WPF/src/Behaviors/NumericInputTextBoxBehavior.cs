/*
 * Limits a TextBox to digits and clamps the value to optional Min and Max bounds when the box
 * loses keyboard focus. Typed and pasted text is checked character by character. A click in the
 * left padding moves the caret to the start of the text, and a click in the right padding moves it
 * to the end.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;

namespace Weldeza.WPF.Behaviors
{
    public class NumericInputTextBoxBehavior : Behavior<TextBox>
    {
        /// <summary>
        /// Min and Max are plain CLR properties, so they cannot be targets of a binding, and
        /// changing them does not re-clamp the current text.
        /// </summary>
        public int? Min { get; set; }

        public int? Max { get; set; }

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.PreviewTextInput += onPreviewTextInput;
            AssociatedObject.LostKeyboardFocus += onLostFocus;
            DataObject.AddPastingHandler(AssociatedObject, onPaste);
            AssociatedObject.MouseDown += associatedObjectOnMouseDown;
        }

        private void onLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Parsing uses the current culture. Text too large for an int fails to parse and is
            // left unchanged.
            if (!int.TryParse(AssociatedObject.Text, out var value))
            {
                return;
            }

            if (Max.HasValue)
            {
                value = System.Math.Min(Max.Value, value);
            }

            if (Min.HasValue)
            {
                // Min is applied last, so Min wins when it exceeds Max. With Max 100, "150"
                // becomes "100".
                value = System.Math.Max(Min.Value, value);
            }

            AssociatedObject.Text = value.ToString();
        }

        private void associatedObjectOnMouseDown(object sender, MouseButtonEventArgs e)
        {
            var position = e.GetPosition(AssociatedObject);
            // A distance from the right edge that is smaller than the right padding means the
            // click landed in the padding strip.
            if (AssociatedObject.ActualWidth - position.X < AssociatedObject.Padding.Right)
            {
                AssociatedObject.CaretIndex = AssociatedObject.Text.Length;
            }
            else if (position.X < AssociatedObject.Padding.Left)
            {
                AssociatedObject.CaretIndex = 0;
            }
        }

        private static void onPaste(object sender, DataObjectPastingEventArgs e)
        {
            if (e.DataObject.GetDataPresent(DataFormats.Text))
            {
                // Convert.ToString turns a null payload into an empty string, which isValid
                // accepts.
                var text = Convert.ToString(e.DataObject.GetData(DataFormats.Text));
                if (!isValid(text))
                {
                    e.CancelCommand();
                }
            }
            else
            {
                e.CancelCommand();
            }
        }

        private static void onPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !isValid(e.Text);
        }

        private static bool isValid(string newText)
            => newText.All(char.IsDigit);

        protected override void OnDetaching()
        {
            AssociatedObject.MouseDown -= associatedObjectOnMouseDown;
            DataObject.RemovePastingHandler(AssociatedObject, onPaste);
            AssociatedObject.LostKeyboardFocus -= onLostFocus;
            AssociatedObject.PreviewTextInput -= onPreviewTextInput;
            base.OnDetaching();
        }
    }
}
