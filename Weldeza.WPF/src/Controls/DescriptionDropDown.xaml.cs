/*
 * Binds a description view model's streams to a popup that lists results and offers a create-new
 * button. Each time the control is activated it points the popup's data context at itself, ties
 * the popup width to the window width, and subscribes to the view model through WhenAnyViewModel.
 * All subscriptions are added to the disposable given by the activation, so ReactiveUI disposes
 * them when the control deactivates. Clicking the create-new button sends a ControlSelect keyboard
 * operation back to the view model.
 */
using System;
using System.Collections.Immutable;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using ReactiveUI;
using Weldeza.Shared.Models.DropDowns;
using Weldeza.WPF.Extensions;
using Weldeza.Core.Desktop.UI.ViewModels.DropDowns.Description;
using RuiButton = System.Windows.Controls.Button;
using WpfControls = System.Windows.Controls;

namespace Weldeza.WPF.Controls
{
    public partial class DescriptionDropDown : ReactiveUserControl<DescriptionDropDownViewModel>
    {
        /// <summary>
        /// Registered as a dependency property so XAML can bind it; the popup reaches it because
        /// its DataContext is set to this control.
        /// </summary>
        public static readonly DependencyProperty PopupPlacementTargetProperty =
            DependencyProperty.Register("PopupPlacementTarget", typeof(UIElement), typeof(DescriptionDropDown));

        private void setItems(ImmutableList<IDescriptionDropDownItemViewModel> items)
        {
            results.ItemsSource = items;
        }

        public UIElement PopupPlacementTarget
        {
            get => (UIElement)GetValue(PopupPlacementTargetProperty);
            set => SetValue(PopupPlacementTargetProperty, value);
        }

        public DescriptionDropDown()
        {
            InitializeComponent();
            // Setup runs on each activation, and every subscription it creates is disposed on
            // deactivation, so nothing piles up across repeated activations.
            this.WhenActivated(setupSubscriptionsOnControlActivated);
        }

        private void setupSubscriptionsOnControlActivated(CompositeDisposable disposable)
        {
            // Lets the popup's PlacementTarget binding resolve against this control's properties
            // rather than the inherited view model.
            popup.DataContext = this;

            // Keeps the popup 16 units narrower than the window but never below 300; a 1000-wide
            // window gives 984, a 250-wide one gives 300.
            Window.GetWindow(this).WhenAnyValue(w => w.ActualWidth)
                .Select(width => Math.Max(width - 16, 300))
                .BindTo(this, view => view.popupRoot.MaxWidth)
                .DisposeWith(disposable);
            this.WhenAnyViewModel(setupViewModelSubscriptions)
                .DisposeWith(disposable);
        }

        private void setupViewModelSubscriptions(DescriptionDropDownViewModel viewModel, CompositeDisposable disposable)
        {
            // Each stream is observed on the main thread before it touches WPF elements, which may
            // only be changed on their own dispatcher thread.
            viewModel.IsDropDownOpen
                .ObserveOnMainThread()
                .Subscribe(isOpen => popup.IsOpen = isOpen)
                .DisposeWith(disposable);

            viewModel.Results
                .ObserveOnMainThread()
                .Subscribe(setItems)
                .DisposeWith(disposable);

            // ResetScrollToTop and BringIndexIntoView return observers that are passed straight to
            // Subscribe.
            viewModel.ResetScrollToTop
                .ObserveOnMainThread()
                .Subscribe(results.ResetScrollToTop())
                .DisposeWith(disposable);

            viewModel.FocusedIndex
                .ObserveOnMainThread()
                .Subscribe(results.BringIndexIntoView())
                .DisposeWith(disposable);

            viewModel.CreateNewButtonCaption
                .ObserveOnMainThread()
                .Subscribe(caption =>
                {
                    createNewItemTextBlock.Text = caption;
                    // The button is collapsed when the caption is null or empty, so the create
                    // option shows only when the view model supplies text.
                    createNewItemButton.Visibility = caption.CollapseIfNullOrEmpty();
                })
                .DisposeWith(disposable);

            // Ctrl+Enter in the description creates the typed item; the button does the same.
            createNewItemButton.Events().Click
                .Subscribe(_ => viewModel.KeyPressed.Accept(Weldeza.Core.Desktop.UI.DropDowns.DropDownKeyboardOperation.ControlSelect))
                .DisposeWith(disposable);
        }
    }
}
