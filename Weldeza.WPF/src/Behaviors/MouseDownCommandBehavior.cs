/*
 * Runs an ICommand when any mouse button is pressed on the attached element, reading the command
 * from the Command attached property.
 */
using System.Windows;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;

namespace Weldeza.WPF.Behaviors
{
    public class MouseDownCommandBehavior : Behavior<UIElement>
    {
        public static readonly DependencyProperty CommandProperty
            = DependencyProperty.RegisterAttached(
                "Command",
                typeof(ICommand),
                typeof(MouseDownCommandBehavior));

        public static ICommand GetCommand(UIElement target)
        {
            return target.GetValue(CommandProperty) as ICommand;
        }

        public static void SetCommand(UIElement target, ICommand value)
        {
            target.SetValue(CommandProperty, value);
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.MouseDown += onMouseDown;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.MouseDown -= onMouseDown;
        }

        private void onMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The command is read from the sender, which is the associated element, so the
            // attached property must be set on that element and not on the behaviour.
            var command = GetCommand(sender as UIElement);
            // The command always gets a null parameter, whichever button was pressed.
            command!.Execute(null);
        }
    }
}
