/*
 * Restricts a TextBox to text that parses as a double under invariant culture, and clamps that
 * value to optional Min and Max bounds. Typed and pasted input is checked before it reaches the
 * box. Clamping runs when the box loses keyboard focus and whenever either bound changes, so a
 * bound set after the text was entered still applies. The input handlers are hooked in OnAttached
 * and removed in OnDetaching.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;

namespace Weldeza.WPF.Behaviors
{
    public class DoubleInputTextBoxBehavior : Behavior<TextBox>
    {
        /// <summary>
        /// Null means no lower bound. Changing either bound re-clamps the current text through the
        /// shared callback.
        /// </summary>
        public static readonly DependencyProperty MinProperty
            = DependencyProperty.Register(
                "Min",
                typeof(double?),
                typeof(DoubleInputTextBoxBehavior),
                new PropertyMetadata(null, onMinMaxPropertyChanged));

        public static readonly DependencyProperty MaxProperty
            = DependencyProperty.Register(
                "Max",
                typeof(double?),
                typeof(DoubleInputTextBoxBehavior),
                new PropertyMetadata(null, onMinMaxPropertyChanged));

        public double? Min
        {
            get => (double?)GetValue(MinProperty);
            set => SetValue(MinProperty, value);
        }

        public double? Max
        {
            get => (double?)GetValue(MaxProperty);
            set => SetValue(MaxProperty, value);
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.LostKeyboardFocus += onLostFocus;
            AssociatedObject.PreviewTextInput += onPreviewTextInput;
            DataObject.AddPastingHandler(AssociatedObject, onPaste);
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.LostKeyboardFocus -= onLostFocus;
            AssociatedObject.PreviewTextInput -= onPreviewTextInput;
            DataObject.RemovePastingHandler(AssociatedObject, onPaste);
        }

        /// <summary>
        /// The bounds can change before the behaviour is attached, which is why updateValue checks
        /// AssociatedObject for null.
        /// </summary>
        private static void onMinMaxPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            (d as DoubleInputTextBoxBehavior)?.updateValue();
        }

        private void onLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {

            updateValue();
        }

        private void onPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // The candidate text is the box's current text with the typed characters appended at
            // the end. Marking the event handled drops the keystroke.
            e.Handled = !isTextAllowed(AssociatedObject.Text + e.Text);
        }

        private void onPaste(object sender, DataObjectPastingEventArgs e)
        {
            // A paste with no text format, such as an image, is refused outright.
            if (!e.DataObject.GetDataPresent(DataFormats.Text))
            {
                e.CancelCommand();
                return;
            }

            // Only the pasted text is checked, not the text it would form together with the box's
            // content. A null from GetData fails the parse and cancels the paste.
            if (!isTextAllowed(e.DataObject.GetData(DataFormats.Text) as string))
            {
                e.CancelCommand();
            }
        }

        private void updateValue()
        {
            if (AssociatedObject == null)
            {
                return;
            }

            // Text that does not parse, including an empty box, is left as it is.
            if (!double.TryParse(AssociatedObject.Text, NumberStyles.Any, CultureInfo.InvariantCulture, out var value))
            {
                return;
            }

            if (Min.HasValue)
            {
                value = Math.Max(Min.Value, value);
            }

            // Max is applied after Min, so Max wins when Min exceeds Max. With Min 5, Max 3 and
            // text "4", the value becomes 5 and then 3.
            if (Max.HasValue)
            {
                value = Math.Min(Max.Value, value);
            }

            // Writing the value back normalises the text. With Min 0 and Max 10, "12.50" becomes
            // "10", and "1e1" also becomes "10".
            AssociatedObject.Text = value.ToString(CultureInfo.InvariantCulture);
        }

        private static bool isTextAllowed(string text)
        {
            // Input is checked with invariant culture, as updateValue parses and formats with
            // invariant culture too.
            return double.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out _);
        }
    }
}
