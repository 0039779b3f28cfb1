using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

namespace Weldeza.WPF.Controls.Notifications;

/// <summary>
/// Tray balloon with a title, a message, a close button and the derived notification's own
/// buttons below. A click elsewhere on it brings the main window forward. When the balloon goes
/// away without the user closing it (its timeout ran out), OnTimeoutClose runs.
/// </summary>
public abstract class NotificationBase : UserControl
{
    private const string template = """
        <ControlTemplate xmlns="http://schemas.microsoft.com/winfx/2006/xaml/presentation"
                         xmlns:x="http://schemas.microsoft.com/winfx/2006/xaml" TargetType="UserControl">
          <Border Width="320" Padding="12" BorderThickness="1"
                  Background="{DynamicResource {x:Static SystemColors.WindowBrushKey}}"
                  BorderBrush="{DynamicResource {x:Static SystemColors.ActiveBorderBrushKey}}">
            <DockPanel>
              <Button x:Name="CloseButton" DockPanel.Dock="Right" VerticalAlignment="Top" Content="&#x2715;" />
              <StackPanel>
                <TextBlock x:Name="TitleTextBlock" FontWeight="Bold" TextWrapping="Wrap" />
                <TextBlock x:Name="MessageTextBlock" TextWrapping="Wrap" Margin="0,4,0,8" />
                <ContentPresenter />
              </StackPanel>
            </DockPanel>
          </Border>
        </ControlTemplate>
        """;

    private static readonly ControlTemplate notificationTemplate = (ControlTemplate)XamlReader.Parse(template);

    private readonly Action close;
    private readonly Action showParentWindow;

    public string Title { get; set; }

    public string Message { get; set; }

    /// <summary>
    /// Set when the user ended the notification, so its disappearance is no timeout.
    /// </summary>
    protected bool ManuallyClosed { get; set; }

    protected NotificationBase(Action close, Action showParentWindow)
    {
        this.close = close;
        this.showParentWindow = showParentWindow;
        Template = notificationTemplate;
        Unloaded += (_, _) =>
        {
            if (!ManuallyClosed)
                OnTimeoutClose();
        };
    }

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        ((TextBlock)GetTemplateChild("TitleTextBlock")).Text = Title;
        ((TextBlock)GetTemplateChild("MessageTextBlock")).Text = Message;
        ((Button)GetTemplateChild("CloseButton")).Click += (_, _) =>
        {
            ManuallyClosed = true;
            close();
        };
    }

    protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
    {
        base.OnMouseLeftButtonUp(e);
        if (e.Handled)
            return;

        showParentWindow();
    }

    protected virtual void OnTimeoutClose()
    {
    }
}
