/*
 * Notification with a single start button whose click is forwarded to a callback supplied by the
 * creator.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Weldeza.WPF.Controls.Notifications;

public partial class ReminderNotification : NotificationBase
{
    private readonly Action startButtonClick;
    
    public ReminderNotification(Action close, Action showParentWindow, Action startButtonClick)
        : base(close, showParentWindow)
    {
        this.startButtonClick = startButtonClick;
        InitializeComponent();
    }

    /// <summary>
    /// Click handler wired from the XAML markup.
    /// </summary>
    private void startButton_OnClick(object sender, RoutedEventArgs e)
    {
        startButtonClick.Invoke();
    }
}
