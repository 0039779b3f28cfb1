/*
 * Code-behind for a two-slide modal dialog: it binds buttons and hyperlinks to the view model's
 * commands, opens URLs the view model emits, and redraws the slide panels and indicator dots
 * whenever CurrentSlide changes. Escape and each Dismiss execution lead to Hide, so every close
 * path goes through the one command. All subscriptions live in the activation disposable.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using ReactiveUI;
using Weldeza.Core.Desktop.UI.ViewModels;
using Weldeza.Shared.Extensions;
using Weldeza.WPF.Views.ContentDialog;
using static Weldeza.WPF.Extensions.RoutedEventArgsExtensions;

namespace Weldeza.WPF.Views;

public partial class TryWeldezaModalDialog : ContentDialogViewBase<TryWeldezaModalViewModel>
{
    /// <summary>
    /// These are resource keys, not brushes; showSlide resolves them through SetResourceReference.
    /// </summary>
    private const string activeDotBrush = "TryWeldeza.Accent";
    private const string inactiveDotBrush = "Brush.UI_020";

    public TryWeldezaModalDialog()
    {
        InitializeComponent();
        this.WhenActivated(onActivated);
    }

    private void onActivated(CompositeDisposable disposable)
    {
        this.BindCommand(ViewModel, vm => vm.ExploreWeldeza20, view => view.ExploreWeldeza20)
            .DisposeWith(disposable);

        this.BindCommand(ViewModel, vm => vm.Back, view => view.BackButton)
            .DisposeWith(disposable);
        
        this.BindCommand(ViewModel, vm => vm.GetDesktopApp, view => view.GetDesktopButton)
            .DisposeWith(disposable);

        this.BindCommand(ViewModel, vm => vm.Dismiss, view => view.CloseButton)
            .DisposeWith(disposable);

        // Both continue buttons share the Dismiss command with the close button.
        this.BindCommand(ViewModel, vm => vm.Dismiss, view => view.ContinueWithTrackOnHook)
            .DisposeWith(disposable);

        this.BindCommand(ViewModel, vm => vm.Dismiss, view => view.ContinueWithTrackOnDetails)
            .DisposeWith(disposable);

        // Hyperlink clicks are turned into a stream by clicksOf and fed to the command.
        clicksOf(MobileLink)
            .InvokeCommand(ViewModel.OpenMobileAppPage)
            .DisposeWith(disposable);

        clicksOf(BrowserLink)
            .InvokeCommand(ViewModel.OpenBrowserExtensionPage)
            .DisposeWith(disposable);

        ViewModel.OpenUrl.Subscribe(Browser.OpenUrl)
            .DisposeWith(disposable);

        ViewModel.WhenAnyValue(vm => vm.CurrentSlide)
            .Subscribe(showSlide)
            .DisposeWith(disposable);

        // Escape is caught in the tunnelling preview phase, passed through DoHandleEvent and
        // reduced to Unit so it can run Dismiss.
        this.Events().PreviewKeyDown
            .Where(args => args.Key == Key.Escape)
            .DoHandleEvent()
            .SelectUnit()
            .InvokeCommand(ViewModel.Dismiss)
            .DisposeWith(disposable);

        // Runs after each Dismiss execution, whatever triggered it.
        ViewModel.Dismiss
            .Subscribe(_ => Hide())
            .DisposeWith(disposable);
    }

    /// <summary>
    /// Slide 0 shows the first panel; any other value, e.g. 1, shows the second.
    /// </summary>
    private void showSlide(int slide)
    {
        var isFirstSlideActive = slide == 0;

        SlideOnePanel.Visibility = isFirstSlideActive ? Visibility.Visible : Visibility.Collapsed;
        SlideTwoPanel.Visibility = isFirstSlideActive ? Visibility.Collapsed : Visibility.Visible;

        // Hidden rather than Collapsed keeps the back button's space in the layout on the first
        // slide.
        BackButton.Visibility = isFirstSlideActive ? Visibility.Hidden : Visibility.Visible;

        // A resource reference keeps following the key, so the dot updates if that resource is
        // replaced at runtime.
        HookSlideDot.SetResourceReference(Shape.FillProperty, isFirstSlideActive ? activeDotBrush : inactiveDotBrush);
        DetailsSlideDot.SetResourceReference(Shape.FillProperty, isFirstSlideActive ? inactiveDotBrush : activeDotBrush);
    }

    /// <summary>
    /// The Click handler is attached on subscribe and removed when the subscription is disposed.
    /// </summary>
    private static IObservable<Unit> clicksOf(Hyperlink hyperlink)
        => Observable
            .FromEventPattern<RoutedEventHandler, RoutedEventArgs>(
                handler => hyperlink.Click += handler,
                handler => hyperlink.Click -= handler)
            .SelectUnit();
}
