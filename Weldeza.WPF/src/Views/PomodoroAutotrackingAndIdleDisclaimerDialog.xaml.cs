/*
 * Shows the Pomodoro autotracking and idle disclaimer dialog. On activation it takes its title,
 * primary button text and formatted message from the view model. When the dialog closes, the
 * don't-remind checkbox is turned into a show-again flag and saved to local settings.
 */
using System;
using ReactiveUI;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Weldeza.Storage.Settings;
using Weldeza.WPF.Extensions;
using Weldeza.WPF.Startup;
using Weldeza.WPF.Views.ContentDialog;

namespace Weldeza.WPF.Views
{
    public partial class PomodoroAutotrackingAndIdleDisclaimerDialog :
        ContentDialogViewBase<Core.Desktop.UI.Navigation.DialogInteraction.PomodoroAutotrackingAndIdleDisclaimerDialogViewModel>
    {
        private readonly ILocalSettings localSettings;

        public PomodoroAutotrackingAndIdleDisclaimerDialog()
        {
            InitializeComponent();
            localSettings = WpfDependencyContainer.Instance.LocalSettings;

            this.WhenActivated(d =>
            {
                Title = ViewModel.Title;
                PrimaryButtonText = ViewModel.PrimaryButtonText;

                MessageTextBlock.FormattedText = ViewModel.ContentText;

                // Saves on every DialogClosing notification, and the subscription ends with the
                // activation.
                this.DialogClosing()
                    .Do(_ => saveShowPomodoroAutotrackingDisclaimerSetting())
                    .Subscribe()
                    .DisposeWith(d);
            });
        }

        private void saveShowPomodoroAutotrackingDisclaimerSetting()
        {
            // A checked box gives false, so the disclaimer is not shown again; an unchecked box or
            // an indeterminate null gives true.
            bool show = DontRemindCheckBox.IsChecked == true
                ? !DontRemindCheckBox.IsChecked.Value
                : true;
            localSettings.ShowPomodoroAutotrackingDisclaimer.Save(show);
        }
    }
}
