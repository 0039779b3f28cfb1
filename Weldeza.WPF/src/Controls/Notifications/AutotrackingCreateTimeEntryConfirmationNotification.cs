/*
 * Notification that offers to start a time entry, passing both a start-button click and an expired
 * timeout to callbacks supplied by its creator.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Weldeza.WPF.Controls.Notifications;

public partial class AutotrackingCreateTimeEntryConfirmationNotification : NotificationBase
{
    private readonly Action startButtonClick;
    private readonly Action onTimedOut;
    
    public AutotrackingCreateTimeEntryConfirmationNotification(Action close, Action showParentWindow, Action startButtonClick, Action onTimedOut)
        : base(close, showParentWindow)
    {
        InitializeComponent();

        this.startButtonClick = startButtonClick;
        this.onTimedOut = onTimedOut;
    }

    /// <summary>
    /// Replaces the base timeout handling with the caller's onTimedOut callback.
    /// </summary>
    protected override void OnTimeoutClose()
    {
        onTimedOut.Invoke();
    }

    private void startTimeEntry(object sender, RoutedEventArgs e)
    {
        // Marks the notification as user-closed before the start callback runs.
        ManuallyClosed = true;
        startButtonClick.Invoke();
    }
}
