/*
 * BaseWindow keeps its view model in a dependency property and exposes Show, Activate, Close,
 * ShowDialog and Owner through IWindowFor, so callers can drive windows without the concrete
 * Window type. DisposableSubscriptionWindow links ReactiveUI activation to the window's lifetime:
 * it registers OnActivated in its constructor and disposes that registration when the window
 * closes.
 */
using System;
using System.Reactive.Disposables;
using System.Windows;
using ModernWpf.Controls;
using ReactiveUI;

namespace Weldeza.WPF.Windows;

public class BaseWindow<TViewModel> : Window, IWindowFor<TViewModel>, IViewFor<TViewModel>, IActivatableView
    where TViewModel : class
{
    public static readonly DependencyProperty ViewModelProperty =
        DependencyProperty.Register(
            nameof(ViewModel), typeof(TViewModel), typeof(BaseWindow<TViewModel>),
            new PropertyMetadata(null)
        );

    /// <summary>
    /// The cast throws if a value of another type is assigned through this untyped view.
    /// </summary>
    object IViewFor.ViewModel
    {
        get => ViewModel;
        set => ViewModel = (TViewModel)value;
    }

    public TViewModel ViewModel
    {
        get => (TViewModel)GetValue(ViewModelProperty);
        set => SetValue(ViewModelProperty, value);
    }

    Window IWindowFor<TViewModel>.Owner
    {
        get => Owner;
        set => Owner = value;
    }

    void IWindowFor<TViewModel>.Show() => Show();

    bool IWindowFor<TViewModel>.Activate() => Activate();

    void IWindowFor<TViewModel>.Close() => Close();

    bool? IWindowFor<TViewModel>.ShowDialog()
        => ShowDialog();
}

public abstract class DisposableSubscriptionWindow<TViewModel> : BaseWindow<TViewModel>
    where TViewModel : class
{
    private readonly IDisposable disposableSubscription;

    protected DisposableSubscriptionWindow()
    {
        // Only registers here; OnActivated runs each time the window is activated, with a fresh
        // CompositeDisposable.
        disposableSubscription = this.WhenActivated(OnActivated);
    }

    protected override void OnClosed(EventArgs e)
    {
        base.OnClosed(e);
        // Disposing after base.OnClosed ends activation handling for the closed window, including
        // any subscriptions added in OnActivated.
        disposableSubscription.Dispose();
    }

    protected abstract void OnActivated(CompositeDisposable d);
}
