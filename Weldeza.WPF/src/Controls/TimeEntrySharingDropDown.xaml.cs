using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using ReactiveUI;
using Weldeza.Core.Desktop.UI.DropDowns.TimeEntrySharing;
using Weldeza.WPF.Extensions;

namespace Weldeza.WPF.Controls
{
    /// <summary>
    /// Searchable list of the workspace's users and groups; checking one invites it to the entry.
    /// </summary>
    public partial class TimeEntrySharingDropDown : ReactiveUserControl<TimeEntrySharingDropDownViewModel>
    {
        public static readonly DependencyProperty PopupPlacementTargetProperty =
            DependencyProperty.Register(nameof(PopupPlacementTarget), typeof(UIElement), typeof(TimeEntrySharingDropDown));

        public UIElement PopupPlacementTarget
        {
            get => (UIElement)GetValue(PopupPlacementTargetProperty);
            set => SetValue(PopupPlacementTargetProperty, value);
        }

        public TimeEntrySharingDropDown()
        {
            InitializeComponent();

            this.WhenActivated(d => this.WhenAnyViewModel(setupViewModelSubscriptions).DisposeWith(d));
        }

        private void setupViewModelSubscriptions(TimeEntrySharingDropDownViewModel vm, CompositeDisposable d)
        {
            vm.IsDropDownOpen
                .ObserveOnMainThread()
                .Subscribe(isOpen =>
                {
                    popup.IsOpen = isOpen;
                    if (isOpen)
                        searchTextBox.Focus();
                })
                .DisposeWith(d);

            Observable.FromEventPattern(handler => popup.Closed += handler, handler => popup.Closed -= handler)
                .Subscribe(_ => vm.IsDropDownOpen.Accept(false))
                .DisposeWith(d);

            Observable.FromEventPattern<System.Windows.Controls.TextChangedEventHandler, System.Windows.Controls.TextChangedEventArgs>(handler => searchTextBox.TextChanged += handler, handler => searchTextBox.TextChanged -= handler)
                .Subscribe(_ => vm.SearchTerm = searchTextBox.Text)
                .DisposeWith(d);

            searchTextBox.Events().KeyDown
                .Select(args => args.Key.ToDropDownKeyboardOperation())
                .Subscribe(vm.KeyPressed.Accept)
                .DisposeWith(d);

            vm.Results
                .ObserveOnMainThread()
                .Subscribe(items => results.ItemsSource = items)
                .DisposeWith(d);

            vm.WhenAnyValue(x => x.ShowNoUsersLabel)
                .ObserveOnMainThread()
                .Subscribe(show => noUsersTextBlock.Visibility = show ? Visibility.Visible : Visibility.Collapsed)
                .DisposeWith(d);
        }
    }
}
