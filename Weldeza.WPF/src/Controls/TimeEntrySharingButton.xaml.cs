using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using ReactiveUI;
using Weldeza.Core.Desktop.UI.ViewModels;
using Weldeza.WPF.Extensions;
using System.Windows.Controls.Primitives;

namespace Weldeza.WPF.Controls
{
    /// <summary>
    /// Shares the entry with workspace users and groups: shows how many are invited and opens the
    /// sharing drop-down.
    /// </summary>
    public partial class TimeEntrySharingButton : ReactiveUserControl<IEditableTimeEntryViewModel>
    {
        public TimeEntrySharingButton()
        {
            InitializeComponent();

            this.WhenActivated(d => this.WhenAnyViewModel(setupViewModelSubscriptions).DisposeWith(d));
        }

        private void setupViewModelSubscriptions(IEditableTimeEntryViewModel vm, CompositeDisposable d)
        {
            var dropDown = vm.TimeEntrySharingDropDown;
            timeEntriesSharingDropDown.ViewModel = dropDown;

            button.Events().Click
                .Subscribe(_ => dropDown.IsDropDownOpen.Accept(button.IsChecked == true))
                .DisposeWith(d);

            dropDown.IsDropDownOpen
                .ObserveOnMainThread()
                .Subscribe(isOpen => button.IsChecked = isOpen)
                .DisposeWith(d);

            vm.WhenAnyValue(x => x.InviteesCount)
                .ObserveOnMainThread()
                .Subscribe(count => inviteesCountTextBlock.Text = count > 0 ? count.ToString() : "")
                .DisposeWith(d);

            dropDown.WhenAnyValue(x => x.IsButtonVisible, x => x.Tooltip)
                .ObserveOnMainThread()
                .Subscribe(state =>
                {
                    Visibility = state.Item1 ? Visibility.Visible : Visibility.Collapsed;
                    button.ToolTip = state.Item2;
                })
                .DisposeWith(d);
        }
    }
}
