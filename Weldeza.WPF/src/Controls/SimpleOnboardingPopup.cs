using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Weldeza.WPF.Controls
{
    /// <summary>
    /// Onboarding hint shown next to its placement target while IsOpen is set. "Got it" runs
    /// SkipStep (the next hint of the flow follows), "Skip tour" runs DismissFlow.
    /// </summary>
    public class SimpleOnboardingPopup : Popup
    {
        public static readonly DependencyProperty PopupPlacementTargetProperty =
            DependencyProperty.Register(nameof(PopupPlacementTarget), typeof(UIElement), typeof(SimpleOnboardingPopup),
                new PropertyMetadata(null, (d, e) => ((Popup)d).PlacementTarget = (UIElement)e.NewValue));

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register(nameof(Text), typeof(string), typeof(SimpleOnboardingPopup),
                new PropertyMetadata(null, (d, e) => ((SimpleOnboardingPopup)d).text.Text = (string)e.NewValue));

        private readonly TextBlock text = new() { TextWrapping = TextWrapping.Wrap, MaxWidth = 240 };

        public UIElement PopupPlacementTarget
        {
            get => (UIElement)GetValue(PopupPlacementTargetProperty);
            set => SetValue(PopupPlacementTargetProperty, value);
        }

        public PlacementMode PopupPlacement
        {
            get => Placement;
            set => Placement = value;
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public ICommand SkipStep { get; set; }

        public ICommand DismissFlow { get; set; }

        public SimpleOnboardingPopup()
        {
            Placement = PlacementMode.Bottom;
            StaysOpen = true;

            var gotIt = new Button { Content = "Got it", Margin = new Thickness(0, 0, 8, 0) };
            gotIt.Click += (_, _) => run(SkipStep);
            var skipTour = new Button { Content = "Skip tour" };
            skipTour.Click += (_, _) => run(DismissFlow);

            var buttons = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 8, 0, 0) };
            buttons.Children.Add(gotIt);
            buttons.Children.Add(skipTour);
            var panel = new StackPanel();
            panel.Children.Add(text);
            panel.Children.Add(buttons);

            Child = new Border
            {
                Child = panel,
                Padding = new Thickness(12),
                BorderThickness = new Thickness(1),
                Background = SystemColors.InfoBrush,
                BorderBrush = SystemColors.ActiveBorderBrush
            };
        }

        private static void run(ICommand command)
        {
            if (command?.CanExecute(null) == true)
                command.Execute(null);
        }
    }
}
