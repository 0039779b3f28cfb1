/*
 * Connects view-model interactions to ModernWpf content dialogs and adds small dialog helpers.
 * BindToView registers an async handler that resolves a dialog view through Splat, gives it a view
 * model built from the interaction input, attaches it to the nearest ICanAttachDialog ancestor,
 * shows it in place and, once it closes, detaches it and returns the view model's output.
 * DialogClosing exposes the Closing event as an observable, and AttachTo adds a dialog to a panel
 * until disposed.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using ModernWpf;
using ModernWpf.Controls;
using ReactiveUI;
using Splat;
using Weldeza.Shared;
using Weldeza.Core.Desktop.UI.Navigation;
using Weldeza.Core.Desktop.UI.Navigation.DialogInteraction;
using Weldeza.WPF.Views.ContentDialog;

namespace Weldeza.WPF.Extensions
{
    public static class ContentDialogExtensions
    {
        public static IDisposable BindToView<TViewModel, TInput, TOutput>(
            this ViewModelInteraction<TViewModel, TInput, TOutput> interaction, FrameworkElement parentView)
            where TViewModel : class
            => interaction.RegisterHandler(async interactionContext =>
            {
                var dialog = Locator.Current.GetService<IDialogFor<TViewModel>>();
                dialog.ViewModel = interaction.GetViewModel(interactionContext.Input);

                // The search includes parentView itself, so a view implementing ICanAttachDialog
                // hosts its own dialog; if none is found the handler throws and no output is set.
                var attachableParent = parentView.FindParentOrSelf<ICanAttachDialog>();
                if (attachableParent is null)
                {
                    throw new InvalidOperationException("Cannot attach a content dialog to any of its parents");
                }

                if (parentView is Window parentWindow)
                {
                    parentWindow.BringOnTop();
                }

                // Waits 100 ms after the window is brought on top and before the dialog is
                // attached.
                await Task.Delay(100);
                var dialogDisposable = attachableParent.AttachDialog((ContentDialogViewBase<TViewModel>)dialog);
                await dialog.ShowAsync(ContentDialogPlacement.InPlace);
                // Runs only after ShowAsync completes, that is after the dialog has closed, so the
                // dialog stays attached for as long as it is visible.
                dialogDisposable.Dispose();

                // A view model that does not implement IOutputViewModel<TOutput> yields default,
                // for example null for a reference-typed output.
                var result = ((IViewFor<TViewModel>)dialog).ViewModel is IOutputViewModel<TOutput> o ? o.Output : default;

                interactionContext.SetOutput(result);
            });

        public static IObservable<ContentDialogClosingEventArgs> DialogClosing(this ContentDialog contentDialog) =>
            Observable.FromEventPattern<TypedEventHandler<ContentDialog, ContentDialogClosingEventArgs>, ContentDialogClosingEventArgs>(
                h => contentDialog.Closing += h,
                h => contentDialog.Closing -= h)
                .Select(e => e.EventArgs);

        public static IDisposable AttachTo(this ContentDialog dialog, Panel container)
        {
            container.Children.Add(dialog);
            // Disposing removes this same dialog from the same panel, undoing the Add.
            return Disposable.Create(() => container.Children.Remove(dialog));
        }
    }
}
