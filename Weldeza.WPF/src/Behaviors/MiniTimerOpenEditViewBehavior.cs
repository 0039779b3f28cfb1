/*
 * Opens the time-entry edit dialog when the mini timer is double-clicked. OnAttached and
 * OnDetaching add and remove the mouse handler on the host element. The handler finds the element
 * that was clicked, reads the attached EditUiElement value from it and passes that value to the
 * view model's command. Elements can tag themselves with that value in XAML, so the dialog knows
 * which part was clicked.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;
using Weldeza.Core.Desktop.UI.Extensions;
using Weldeza.Core.Desktop.UI.ViewModels;
using Weldeza.WPF.Extensions;

namespace Weldeza.WPF.Behaviors
{
    internal class MiniTimerOpenEditViewBehavior : Behavior<FrameworkElement>
    {
        /// <summary>
        /// Defaults to EditTimeEntryUiElement.None, so elements that were never tagged still
        /// produce a valid argument.
        /// </summary>
        public static readonly DependencyProperty EditUiElementProperty =
            DependencyProperty.RegisterAttached(
                "EditUiElement",
                typeof(EditTimeEntryUiElement),
                typeof(MiniTimerOpenEditViewBehavior),
                new PropertyMetadata(EditTimeEntryUiElement.None));

        public static EditTimeEntryUiElement GetEditUiElement(UIElement target)
            => (EditTimeEntryUiElement)target.GetValue(EditUiElementProperty);

        public static void SetEditUiElement(UIElement target, EditTimeEntryUiElement value)
            => target.SetValue(EditUiElementProperty, value);

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.MouseLeftButtonDown += onMouseDown;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.MouseLeftButtonDown -= onMouseDown;
            base.OnDetaching();
        }

        private void onMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Single clicks and the first click of a double click return here, so only a second or
            // later click acts.
            if (e.ClickCount < 2) return;

            var source = e.OriginalSource;
            // A Run is text content, not a FrameworkElement, so the tag is read from its parent
            // instead, such as the containing TextBlock.
            if (source is Run run) source = run.Parent;
            if (!(source is FrameworkElement element)) return;

            // Without a MiniTimerViewModel data context there is no command to call, so the click
            // is ignored.
            var vm = AssociatedObject.DataContext as MiniTimerViewModel;
            if (vm is null) return;

            Application.Current.MainWindow.BringOnTop();
            var uiElement = GetEditUiElement(element);
            // The command's result is subscribed with no handlers, so any value it produces is
            // discarded.
            vm.OpenEditTimeEntryDialogCommand.ExecuteIfPossible(uiElement).Subscribe();
        }
    }
}
