/*
 * Extension helpers that tie WPF controls to reactive code: deferred dispatcher calls, validation
 * display, keyboard shortcuts, native file dialogs, radio-button and text-input observables, and
 * per-view-model subscription scopes. Most binding methods return an IDisposable whose disposal
 * undoes what the call set up, such as removing a key binding, clearing shown validation errors or
 * ending a subscription, so callers can gather them in a CompositeDisposable tied to the view's
 * lifetime. Validation display is delegated to DependencyObjectValidationHelper.DisplayValidation.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Reactive.Disposables;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using ReactiveUI;
using Microsoft.Win32;
using Weldeza.Core.Desktop.UI;
using Weldeza.Core.Desktop.UI.Extensions;
using Weldeza.Shared;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Extensions.Reactive;
using Weldeza.WPF.Controls;
using ReactiveUI.Validation.Abstractions;
using ReactiveUI.Validation.Helpers;

namespace Weldeza.WPF.Extensions
{
    public static class ControlExtensions
    {
        public static void FocusDispatched(this UIElement control)
        {
            void focusCallback() => control.Focus();
            // Focus is not set immediately; it is queued through RunDispatched and happens once
            // the dispatcher reaches idle priority.
            control.RunDispatched(focusCallback);
        }

        public static void RunDispatched(this UIElement control, Action action)
        {
            // BeginInvoke returns at once; SystemIdle is the lowest priority here, so the action
            // runs only after pending higher-priority dispatcher work such as layout and
            // rendering.
            control.Dispatcher.BeginInvoke(DispatcherPriority.SystemIdle, action);
        }

        public static IDisposable BindValidationError<TView, TViewModel>(
            this TView view,
            TViewModel viewModel,
            Func<TViewModel, ValidationHelper> validation,
            Func<TView, DependencyObject> uiElementSelector)
            where TView : FrameworkElement
            where TViewModel : IValidatableViewModel
        {
            // Holds two parts: the subscription that shows each new validation state, and a
            // cleanup that resets the element to valid when the binding is disposed.
            var compositeDisposable = new CompositeDisposable();

            // uiElementSelector is called on every change, so the target element is looked up
            // again each time rather than captured once; updates are moved to the main thread
            // because they touch WPF elements.
            validation(viewModel)
                .ValidationChanged
                .ObserveOnMainThread()
                .Subscribe(state => DependencyObjectValidationHelper.DisplayValidation(uiElementSelector(view), state))
                .DisposeWith(compositeDisposable);

            // On disposal the selected element receives the Valid state, so DisplayValidation
            // removes the errors it shows and returns before adding any.
            Disposable.Create(
                    uiElementSelector,
                    uiElementFactory => DependencyObjectValidationHelper.DisplayValidation(
                        uiElementFactory(view),
                        ReactiveUI.Validation.States.ValidationState.Valid))
                .DisposeWith(compositeDisposable);

            return compositeDisposable;
        }

        public static IDisposable BindKeyboardShortcut<TView>(this TView view, RelayCommand command, Key key, ModifierKeys modifierKeys = ModifierKeys.None)
            where TView : FrameworkElement
        {
            var keyBinding = new KeyBinding(command, key, modifierKeys);
            view.InputBindings.Add(keyBinding);

            // Disposing removes exactly this KeyBinding instance, leaving other bindings on the
            // same key untouched.
            return Disposable.Create(keyBinding, view.InputBindings.Remove);
        }

        /// <summary>
        /// Same as the RelayCommand overload but for a ReactiveCommand; the default
        /// ModifierKeys.None binds the bare key.
        /// </summary>
        public static IDisposable BindKeyboardShortcut<TView, TParam, TResult>(
            this TView view,
            ReactiveCommand<TParam, TResult> command,
            Key key,
            ModifierKeys modifierKeys = ModifierKeys.None)
            where TView : FrameworkElement
        {
            var keyBinding = new KeyBinding(command, key, modifierKeys);
            view.InputBindings.Add(keyBinding);

            return Disposable.Create(keyBinding, view.InputBindings.Remove);
        }

        public static IDisposable BindKeyboardShortcut<TView, TParam>(
            this TView view,
            RelayCommand<TParam> command,
            TParam commandParameter,
            Key key,
            ModifierKeys modifierKeys = ModifierKeys.None)
            where TView : FrameworkElement
        {
            // The fixed parameter is passed to the command each time the shortcut fires.
            var keyBinding = new KeyBinding(command, key, modifierKeys)
            {
                CommandParameter = commandParameter
            };
            view.InputBindings.Add(keyBinding);

            return Disposable.Create(keyBinding, view.InputBindings.Remove);
        }

        public static IDisposable BindKeyboardShortcut<TView, TParam, TResult>(
            this TView view,
            ReactiveCommand<TParam, TResult> command,
            TParam commandParameter,
            Key key,
            ModifierKeys modifierKeys = ModifierKeys.None)
            where TView : FrameworkElement
        {
            var keyBinding = new KeyBinding(command, key, modifierKeys)
            {
                CommandParameter = commandParameter
            };
            view.InputBindings.Add(keyBinding);

            return Disposable.Create(keyBinding, view.InputBindings.Remove);
        }

        public static IDisposable BindToNativeOpenFileDialog(this ReactiveUI.Interaction<Unit, string> dialogInteraction)
            => dialogInteraction.RegisterHandler(context =>
            {
                var dialog = new Microsoft.Win32.OpenFileDialog();
                var result = dialog.ShowDialog();
                // ShowDialog returns a nullable bool that is true only when the user confirms, so
                // a cancelled or closed dialog produces a null output.
                context.SetOutput(result == true ? dialog.FileName : null);
            });

        public static IDisposable BindToNativeSaveFileDialog(this ReactiveUI.Interaction<SaveFileDialogOptions, string> dialogInteraction)
            => dialogInteraction.RegisterHandler(context =>
            {
                var options = context.Input;
                var dialog = new Microsoft.Win32.SaveFileDialog();

                // With null options the dialog keeps its default file name and filter.
                if (options != null)
                {
                    dialog.FileName = options.FileName;
                    dialog.Filter = options.Filter;
                }

                var result = dialog.ShowDialog();
                context.SetOutput(result == true ? dialog.FileName : null);
            });

        /// <summary>
        /// Creates the binding each time condition emits true and disposes it on false;
        /// SerialDisposable disposes the previous binding on every assignment, so true, true, false
        /// creates two bindings, disposes the first at the second true and the second at false.
        /// </summary>
        public static IDisposable ActivateOnlyWhen(this Func<IDisposable> bindingFunc, IObservable<bool> condition)
        {
            var compositeDisposable = new CompositeDisposable();
            var bindingDisposable = new SerialDisposable();

            condition
                .Subscribe(shouldActivate => bindingDisposable.Disposable = shouldActivate ? bindingFunc() : null)
                .DisposeWith(compositeDisposable);

            // Added after the condition subscription, so disposal first stops the condition and
            // then disposes the current binding, and no new binding can be created afterwards.
            bindingDisposable.DisposeWith(compositeDisposable);

            return compositeDisposable;
        }

        /// <summary>
        /// Emits the paired value whenever one of the buttons raises Checked; unchecking emits
        /// nothing, and an empty mapping gives a sequence that completes at once.
        /// </summary>
        public static IObservable<TValue> MapRadioButtons<TView, TValue>(
            this TView view,
            params (RadioButton button, TValue value)[] valueMapping)
            => valueMapping.Select(m => m.button.Events().Checked.SelectValue(m.value)).Merge();

        /// <summary>
        /// Filters KeyDown events to the one key and emits that key, not the event arguments.
        /// </summary>
        public static IObservable<Key> KeyDown(this RxUIElementEvents rxEvents, Key key)
            => rxEvents
                .KeyDown
                .Where(args => args.Key == key)
                .Select(args => args.Key);

        public static IDisposable WhenAnyViewModel<TViewModel>(this IViewFor<TViewModel> view, Action<TViewModel, CompositeDisposable> setup)
            where TViewModel : class
        {
            var compositeDisposable = new CompositeDisposable();
            var vmSubscriptions = new CompositeDisposable();
            // WhenAnyValue also emits the current ViewModel on subscription, so setup runs once at
            // once and again on each change, including with null when the ViewModel is cleared.
            view.WhenAnyValue(view => view.ViewModel)
                .Subscribe(viewModel =>
                {
                    // Clear disposes the subscriptions made for the previous view model before
                    // setup adds the new ones, so at most one view model's subscriptions are live.
                    vmSubscriptions.Clear();
                    setup(viewModel, vmSubscriptions);
                })
                .DisposeWith(compositeDisposable);

            // Disposing the result ends the ViewModel watch first, then the subscriptions of the
            // current view model.
            vmSubscriptions.DisposeWith(compositeDisposable);

            return compositeDisposable;
        }

        public static IDisposable WhenAnyViewModel<TViewModelParent, TViewModelChild>(
            this IViewFor<TViewModelParent> view,
            System.Linq.Expressions.Expression<Func<IViewFor<TViewModelParent>, TViewModelChild>> getChildViewModel,
            Action<TViewModelChild, CompositeDisposable> setup)
            where TViewModelParent : class
            where TViewModelChild : class
        {
            var compositeDisposable = new CompositeDisposable();
            var vmSubscriptions = new CompositeDisposable();
            // Follows the expression path, so setup reruns whenever any link in the path changes
            // and yields a different child view model.
            view.WhenAnyValue(getChildViewModel)
                .Subscribe(viewModel =>
                {
                    vmSubscriptions.Clear();
                    setup(viewModel, vmSubscriptions);
                })
                .DisposeWith(compositeDisposable);

            vmSubscriptions.DisposeWith(compositeDisposable);

            return compositeDisposable;
        }

        /// <summary>
        /// Drops Text changes made while IsTextBeingChangedProgrammatically or IsImeComposing is
        /// set, and merges in ImeCompositionCompleted values so composed text still arrives once
        /// composition ends.
        /// </summary>
        public static IObservable<string> UserInput(this ExtendedTextBox extendedTextBox)
            => extendedTextBox.ObservePropertyValue(tb => tb.Text)
                .Where(_ => !extendedTextBox.IsTextBeingChangedProgrammatically)
                .Where(_ => !extendedTextBox.IsImeComposing)
                .Merge(extendedTextBox.ImeCompositionCompleted);

        /// <summary>
        /// Reads Text at the moment the element itself is about to lose keyboard focus, before the
        /// non-preview LostFocus event.
        /// </summary>
        public static IObservable<string> TextOnPreviewLostFocus(this TextBox textBox)
            => textBox.PreviewLostFocus().Select(_ => textBox.Text);

        public static IObservable<KeyboardFocusChangedEventArgs> PreviewLostFocus(this UIElement element)
            => element.Events()
                .PreviewLostKeyboardFocus
                .Where(args => args.Source == element);

        public static TControl BindRelay<TControl, TEvent>(
            this TControl control,
            Func<TControl, IObservable<TEvent>> observableSelector,
            IRelay<TEvent> relay,
            CompositeDisposable compositeDisposable)
        {
            // The subscription is owned by the caller's CompositeDisposable; the control is
            // returned so calls can be chained.
            observableSelector(control)
                .SubscribeWithRelay(relay)
                .DisposeWith(compositeDisposable);

            return control;
        }
    }
}
