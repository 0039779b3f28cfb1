/*
 * A base class for ModernWpf content dialogs that are bound to a typed view model and that also
 * report clicks on the area around the dialog panel. The view model lives in a dependency property
 * and is exposed both typed and untyped, so ReactiveUI can bind it. The constructor turns on tab
 * cycling and shortens the close timer through reflection. OnApplyTemplate then finds the template
 * parts and sends the qualifying left clicks into ClickedAway. Showing the dialog through
 * IDialogFor awaits the result and passes it to OnContentDialogResultReceived before returning it,
 * so subclasses can translate the result.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using ModernWpf.Controls;
using ReactiveUI;

namespace Weldeza.WPF.Views.ContentDialog;

public abstract class ContentDialogViewBase<TViewModel> : ModernWpf.Controls.ContentDialog, IDialogFor<TViewModel>,
    IViewFor<TViewModel>, IActivatableView
    where TViewModel : class
{
    /// <summary>
    /// Backs ViewModel so that WPF bindings can set it; it starts as null.
    /// </summary>
    public static readonly DependencyProperty ViewModelProperty =
        DependencyProperty.Register(
            nameof(ViewModel), typeof(TViewModel), typeof(ContentDialogViewBase<TViewModel>),
            new PropertyMetadata(null)
        );

    public TViewModel ViewModel
    {
        get => (TViewModel)GetValue(ViewModelProperty);
        set => SetValue(ViewModelProperty, value);
    }

    /// <summary>
    /// Untyped access for ReactiveUI; setting a value of any other type makes the cast throw
    /// InvalidCastException.
    /// </summary>
    object IViewFor.ViewModel
    {
        get => ViewModel;
        set => ViewModel = (TViewModel)value;
    }

    /// <summary>
    /// Template parts; they are null until OnApplyTemplate runs, and also null if the template
    /// lacks them.
    /// </summary>
    protected FrameworkElement BackgroundElement { get; private set; }

    protected FrameworkElement LayoutRoot { get; private set; }

    /// <summary>
    /// A read-only view of clickedAway, so subscribers cannot push values into it themselves.
    /// </summary>
    public IObservable<MouseButtonEventArgs> ClickedAway { get; }

    private readonly Subject<MouseButtonEventArgs> clickedAway = new();

    protected ContentDialogViewBase()
    {
        ClickedAway = clickedAway.AsObservable();

        // With Cycle, Ctrl+Tab wraps from the last focusable element back to the first one inside
        // the dialog.
        KeyboardNavigation.SetControlTabNavigation(this, KeyboardNavigationMode.Cycle);
        reduceDialogCloseDelay();
    }

    /// <summary>
    /// Finds the base dialog's private close timer by reflection and sets its interval to 100 ms.
    /// If the field is not found or holds no DispatcherTimer, nothing changes.
    /// </summary>
    private void reduceDialogCloseDelay()
    {
        var field = typeof(ModernWpf.Controls.ContentDialog).GetField("m_closeTimer",
            System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

        if (field == null)
            return;

        if (field.GetValue(this) is not System.Windows.Threading.DispatcherTimer closeTimer)
            return;

        closeTimer.Interval = TimeSpan.FromMilliseconds(100);
    }
        
    async Task<ContentDialogResult> IDialogFor<TViewModel>.ShowAsync(ContentDialogPlacement placement)
    {
        var result = await ShowAsync(placement);
        OnContentDialogResultReceived(result);
        return result;
    }

    /// <summary>
    /// Has no default behaviour. It runs after the dialog closes and before the interface ShowAsync
    /// returns the same result.
    /// </summary>
    protected virtual void OnContentDialogResultReceived(ContentDialogResult contentDialogResult)
    {
    }

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        BackgroundElement = GetTemplateChild("BackgroundElement") as FrameworkElement;
        LayoutRoot = GetTemplateChild("LayoutRoot") as FrameworkElement;

        // A click counts as "clicked away" when its source lies inside LayoutRoot but not inside
        // BackgroundElement. Each application of the template adds one more subscription.
        this.Events().MouseLeftButtonDown
            .Where(args =>
                args.OriginalSource is DependencyObject originalSource
                && !BackgroundElement.IsAncestorOf(originalSource)
                && LayoutRoot.IsAncestorOf(originalSource)
            )
            .Subscribe(clickedAway);
    }
}
