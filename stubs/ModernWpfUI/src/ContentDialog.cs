// Stand-in for ModernWpfUI's ContentDialog and its result, placement and closing types (package not
// served here). The dialog sits collapsed where it is placed; ShowAsync shows it over its
// container and completes with the button that closed it.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

namespace ModernWpf.Controls
{
    public enum ContentDialogResult
    {
        None,
        Primary,
        Secondary
    }

    public enum ContentDialogPlacement
    {
        InPlace
    }

    /// <summary>
    /// The package's dialog also raises Opened and Closed and has PrimaryButtonClick,
    /// SecondaryButtonClick and CloseButtonClick events; this stub has none of them.
    /// </summary>
    public class ContentDialog : ContentControl
    {
        // LayoutRoot (the overlay) and BackgroundElement (the card) are the parts the real template has.
        private const string template = """
            <ControlTemplate xmlns="http://schemas.microsoft.com/winfx/2006/xaml/presentation"
                             xmlns:x="http://schemas.microsoft.com/winfx/2006/xaml" TargetType="ContentControl">
              <Grid x:Name="LayoutRoot" Background="#66000000">
                <Border x:Name="BackgroundElement" HorizontalAlignment="Center" VerticalAlignment="Center"
                        MinWidth="320" MaxWidth="548" Padding="24" BorderThickness="1"
                        Background="{DynamicResource {x:Static SystemColors.WindowBrushKey}}"
                        BorderBrush="{DynamicResource {x:Static SystemColors.ActiveBorderBrushKey}}">
                  <DockPanel>
                    <ContentPresenter DockPanel.Dock="Top" Margin="0,0,0,12" TextElement.FontSize="20"
                                      Content="{Binding Title, RelativeSource={RelativeSource TemplatedParent}}" />
                    <StackPanel DockPanel.Dock="Bottom" Orientation="Horizontal" HorizontalAlignment="Right" Margin="0,24,0,0">
                      <Button x:Name="PrimaryButton" MinWidth="96" Margin="8,0,0,0"
                              Content="{Binding PrimaryButtonText, RelativeSource={RelativeSource TemplatedParent}}" />
                      <Button x:Name="SecondaryButton" MinWidth="96" Margin="8,0,0,0"
                              Content="{Binding SecondaryButtonText, RelativeSource={RelativeSource TemplatedParent}}" />
                      <Button x:Name="CloseButton" MinWidth="96" Margin="8,0,0,0"
                              Content="{Binding CloseButtonText, RelativeSource={RelativeSource TemplatedParent}}" />
                    </StackPanel>
                    <ContentPresenter />
                  </DockPanel>
                </Border>
              </Grid>
            </ControlTemplate>
            """;

        public static readonly DependencyProperty TitleProperty = register<object>(nameof(Title));
        public static readonly DependencyProperty PrimaryButtonTextProperty = register<string>(nameof(PrimaryButtonText));
        public static readonly DependencyProperty SecondaryButtonTextProperty = register<string>(nameof(SecondaryButtonText));
        public static readonly DependencyProperty CloseButtonTextProperty = register<string>(nameof(CloseButtonText));

        private TaskCompletionSource<ContentDialogResult> showing;
        private bool isClosing;

        static ContentDialog()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ContentDialog), new FrameworkPropertyMetadata(typeof(ContentDialog)));
            TemplateProperty.OverrideMetadata(typeof(ContentDialog), new FrameworkPropertyMetadata(XamlReader.Parse(template)));
        }

        public ContentDialog() => Visibility = Visibility.Collapsed;

        public event TypedEventHandler<ContentDialog, ContentDialogClosingEventArgs> Closing;

        public object Title { get => GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public string PrimaryButtonText { get => (string)GetValue(PrimaryButtonTextProperty); set => SetValue(PrimaryButtonTextProperty, value); }
        public string SecondaryButtonText { get => (string)GetValue(SecondaryButtonTextProperty); set => SetValue(SecondaryButtonTextProperty, value); }
        public string CloseButtonText { get => (string)GetValue(CloseButtonTextProperty); set => SetValue(CloseButtonTextProperty, value); }

        /// <summary>
        /// placement is ignored, so the dialog always shows where it sits in the tree.
        /// </summary>
        public Task<ContentDialogResult> ShowAsync(ContentDialogPlacement placement)
        {
            if (showing is not null)
                throw new InvalidOperationException("The dialog is already open.");

            showing = new TaskCompletionSource<ContentDialogResult>();
            Visibility = Visibility.Visible;
            return showing.Task;
        }

        public void Hide() => close(ContentDialogResult.None);

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            hookButton("PrimaryButton", ContentDialogResult.Primary);
            hookButton("SecondaryButton", ContentDialogResult.Secondary);
            hookButton("CloseButton", ContentDialogResult.None);
            updateButtons();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Key != Key.Escape || e.Handled)
                return;

            e.Handled = true;
            Hide();
        }

        /// <summary>
        /// Closing handlers may cancel the close, also after awaiting a deferral.
        /// </summary>
        private async void close(ContentDialogResult result)
        {
            if (showing is null || isClosing)
                return;

            isClosing = true;
            var args = new ContentDialogClosingEventArgs(result);
            Closing?.Invoke(this, args);
            await args.WhenDeferralsComplete();
            isClosing = false;
            if (args.Cancel)
                return;

            var shown = showing;
            showing = null;
            Visibility = Visibility.Collapsed;
            shown.SetResult(result);
        }

        private void hookButton(string name, ContentDialogResult result)
        {
            if (GetTemplateChild(name) is Button button)
                button.Click += (_, _) => close(result);
        }

        private void updateButtons()
        {
            void show(string name, string text)
            {
                if (GetTemplateChild(name) is UIElement button)
                    button.Visibility = string.IsNullOrEmpty(text) ? Visibility.Collapsed : Visibility.Visible;
            }

            show("PrimaryButton", PrimaryButtonText);
            show("SecondaryButton", SecondaryButtonText);
            show("CloseButton", CloseButtonText);
        }

        private static DependencyProperty register<T>(string name)
            => DependencyProperty.Register(name, typeof(T), typeof(ContentDialog),
                new PropertyMetadata(null, (d, _) => ((ContentDialog)d).updateButtons()));
    }

    public class ContentDialogClosingEventArgs : EventArgs
    {
        private readonly List<Task> deferrals = new();

        internal ContentDialogClosingEventArgs(ContentDialogResult result) => Result = result;

        public ContentDialogResult Result { get; }

        public bool Cancel { get; set; }

        /// <summary>
        /// The dialog waits with closing (and reading Cancel) until every deferral is completed.
        /// </summary>
        public ContentDialogClosingDeferral GetDeferral()
        {
            var deferral = new ContentDialogClosingDeferral();
            deferrals.Add(deferral.Completed);
            return deferral;
        }

        internal Task WhenDeferralsComplete() => Task.WhenAll(deferrals);
    }

    public class ContentDialogClosingDeferral
    {
        private readonly TaskCompletionSource completion = new();

        internal Task Completed => completion.Task;

        public void Complete() => completion.TrySetResult();
    }
}
