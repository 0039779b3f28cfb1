// Stand-in for ReactiveUI.WPF's RoutedViewHost (package not served here).
using System;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;

namespace ReactiveUI
{
    /// <summary>
    /// Shows the view registered for the router's current view model, and swaps it on every
    /// navigation.
    /// </summary>
    public class RoutedViewHost : ContentControl
    {
        public static readonly DependencyProperty RouterProperty =
            DependencyProperty.Register(nameof(Router), typeof(RoutingState), typeof(RoutedViewHost),
                new PropertyMetadata(null, (d, e) => ((RoutedViewHost)d).follow((RoutingState)e.NewValue)));

        private readonly SerialDisposable subscription = new();

        public RoutingState Router
        {
            get => (RoutingState)GetValue(RouterProperty);
            set => SetValue(RouterProperty, value);
        }

        private void follow(RoutingState router)
            => subscription.Disposable = router?.CurrentViewModel.Subscribe(show);

        private void show(IRoutableViewModel viewModel)
        {
            if (viewModel is null)
            {
                Content = null;
                return;
            }

            var view = ViewLocator.Current.ResolveView(viewModel)
                ?? throw new Exception($"Couldn't find a view for view model {viewModel.GetType().FullName}.");
            view.ViewModel = viewModel;
            Content = view;
        }
    }
}
