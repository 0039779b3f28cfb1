/*
 * Notification with continue and start buttons, each forwarding its click to a caller-supplied
 * callback. The caller can also disable the continue button when it is constructed.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Weldeza.WPF.Controls.Notifications;

public partial class PomodoroNotification : NotificationBase
{
    private readonly Action continueButtonClick;
    private readonly Action startButtonClick;

    public PomodoroNotification(Action close, Action showParentWindow, Action continueButtonClick, Action startButtonClick, bool disableContinueButton)
        : base(close, showParentWindow)
    {
        this.continueButtonClick = continueButtonClick;
        this.startButtonClick = startButtonClick;
        InitializeComponent();
        
        // Must come after InitializeComponent, because continueButton is a named XAML element
        // whose field is only set during that call.
        continueButton.IsEnabled = !disableContinueButton;
    }
    
    private void continueTimeEntry(object sender, RoutedEventArgs e)
    {
        continueButtonClick.Invoke();
    }

    private void startTimeEntry(object sender, RoutedEventArgs e)
    {
        startButtonClick.Invoke();
    }
}
