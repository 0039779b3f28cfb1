/*
 * Optionally selects all text when the TextBox gets keyboard focus, except when the focus comes
 * from a left-button click over the box, so that a click can still place the caret.
 */
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;

namespace Weldeza.WPF.Behaviors
{
    public sealed class TextBoxOnKeyboardFocusBehavior : Behavior<TextBox>
    {
        public bool SelectAll { get; set; }

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.GotKeyboardFocus += onGotKeyboardFocus;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.GotKeyboardFocus -= onGotKeyboardFocus;
            base.OnDetaching();
        }

        private void onGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Selection is skipped only when the button is pressed and the pointer is over the
            // box. Focus by keyboard, such as Tab, always selects.
            if (Mouse.LeftButton != MouseButtonState.Pressed || !AssociatedObject.IsMouseOver)
            {
                if (SelectAll)
                {
                    AssociatedObject.SelectAll();
                }
            }
        }
    }
}
