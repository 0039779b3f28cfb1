/*
 * Provides an attached IsEnabled property that makes a TextBox select all of its text on a triple
 * left click. Setting it to true subscribes to the box's PreviewMouseLeftButtonDown, setting it to
 * false unsubscribes, and targets that are not TextBoxes are ignored.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Weldeza.WPF.Behaviors
{
    public static class TripleClickSelectAllTextBoxBehavior
    {
        public static readonly DependencyProperty IsEnabledProperty
            = DependencyProperty.RegisterAttached(
                "IsEnabled",
                typeof(bool),
                typeof(TripleClickSelectAllTextBoxBehavior),
                new PropertyMetadata(false, onPropertyChanged)
            );

        public static bool GetIsEnabled(DependencyObject element)
            => (bool)element.GetValue(IsEnabledProperty);

        public static void SetIsEnabled(DependencyObject element, bool value)
            => element.SetValue(IsEnabledProperty, value);

        private static void onPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is TextBox textBox))
                return;

            if ((bool)e.NewValue)
                textBox.PreviewMouseLeftButtonDown += selectAllOnTripleClick;
            else
                textBox.PreviewMouseLeftButtonDown -= selectAllOnTripleClick;
        }

        private static void selectAllOnTripleClick(object sender, MouseButtonEventArgs e)
        {
            // The check requires exactly three, so a fourth rapid click, with a ClickCount of 4,
            // does not select all again.
            if (e.ClickCount == 3)
                ((TextBox)sender).SelectAll();
        }
    }
}
