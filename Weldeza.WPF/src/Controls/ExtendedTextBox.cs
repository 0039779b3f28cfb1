/*
 * A TextBox that tracks IME composition by hooking window messages of the HwndSource hosting it.
 * It also records whether its context menu is open and whether its text is being set from code.
 * The hook is added on Loaded and removed on Unloaded. A start message sets IsImeComposing and
 * signals ImeCompositionStarted. An end message, or losing focus mid-composition, clears the flag
 * and later publishes Text on ImeCompositionCompleted.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Windows.Input;

namespace Weldeza.WPF.Controls
{
    public class ExtendedTextBox : TextBox
    {
        private readonly Subject<Unit> imeCompositionStarted = new Subject<Unit>();
        private readonly Subject<string> imeCompositionCompleted = new Subject<string>();

        private const int wmImeStartComposition = 0x010D;
        private const int wmImeEndComposition = 0x010E;

        private HwndSource hwndSource;
        
        /// <summary>
        /// True only during SetText's assignment. TextChanged handlers run synchronously inside
        /// that assignment, so they can see the change came from code.
        /// </summary>
        public bool IsTextBeingChangedProgrammatically { get; private set; }

        public bool IsContextMenuOpen { get; private set; }
        
        public bool IsImeComposing { get; private set; }
        
        public IObservable<Unit> ImeCompositionStarted => imeCompositionStarted.AsObservable();
        public IObservable<string> ImeCompositionCompleted => imeCompositionCompleted.AsObservable();

        public ExtendedTextBox()
        {
            Loaded += onLoaded;
            Unloaded += onUnloaded;
        }

        public void SetText(string text)
        {
            // Text set from code is dropped while composing, so it cannot overwrite a composition
            // in progress. Equal text is skipped, which leaves the caret where it is.
            if (IsImeComposing) return;
            if (text == Text) return;

            IsTextBeingChangedProgrammatically = true;
            Text = text;
            // After the assignment, the caret is placed after the last character, for example
            // index 4 for "1:30".
            CaretIndex = text.Length;
            IsTextBeingChangedProgrammatically = false;
        }

        protected override void OnContextMenuOpening(ContextMenuEventArgs e)
        {
            base.OnContextMenuOpening(e);
            IsContextMenuOpen = true;
        }

        protected override void OnContextMenuClosing(ContextMenuEventArgs e)
        {
            base.OnContextMenuClosing(e);
            IsContextMenuOpen = false;
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            // The hook ignores messages while this box lacks focus, so an end-of-composition
            // message arriving after focus loss would be dropped. Composition is completed here
            // instead.
            if (!IsImeComposing) return;

            IsImeComposing = false;
            // Publishing is deferred at Background priority, so Text is read after work already
            // queued at higher priorities has run, not at this moment.
            Dispatcher.BeginInvoke(
                new Action(() => imeCompositionCompleted.OnNext(Text)),
                DispatcherPriority.Background);
        }

        private void onLoaded(object sender, RoutedEventArgs e)
        {
            // Guards against adding the hook twice when Loaded fires again without an intervening
            // Unloaded.
            if (hwndSource != null) return;

            // When the presentation source is not an HwndSource, no hook is added and IME state is
            // never tracked.
            hwndSource = PresentationSource.FromVisual(this) as HwndSource;
            hwndSource?.AddHook(onWindowMessage);
        }

        private void onUnloaded(object sender, RoutedEventArgs e)
        {
            if (hwndSource == null) return;

            hwndSource.RemoveHook(onWindowMessage);
            hwndSource = null;
            // Once unhooked, no end message can arrive, so the composing flag is reset here.
            IsImeComposing = false;
        }

        private IntPtr onWindowMessage(
            IntPtr hwnd,
            int msg,
            IntPtr wParam,
            IntPtr lParam,
            ref bool handled)
        {
            // Messages go to the whole window, so only the focused box reacts. Other
            // ExtendedTextBoxes in the same window ignore them.
            if (!IsKeyboardFocused) return IntPtr.Zero;

            switch (msg)
            {
                case wmImeStartComposition:
                    IsImeComposing = true;
                    imeCompositionStarted.OnNext(Unit.Default);
                    break;

                case wmImeEndComposition:
                    IsImeComposing = false;
                    Dispatcher.BeginInvoke(
                        new Action(() => imeCompositionCompleted.OnNext(Text)),
                        DispatcherPriority.Background);
                    break;
            }

            // handled is never set and zero is returned, so every message continues to normal
            // processing.
            return IntPtr.Zero;
        }
    }
}
