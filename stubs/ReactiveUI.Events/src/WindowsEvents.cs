// Stand-in for ReactiveUI.Events.WPF (package not served here): like the package, each
// `.Events()` extension and its Rx*Events class lives in the namespace of the WPF type it wraps,
// and every property is an observable of that event's arguments.
using System.ComponentModel;
using System.Reactive.Linq;
using System.Windows.Input;

namespace System.Windows
{
    public static class EventExtensions
    {
        public static RxUIElementEvents Events(this UIElement item) => new(item);

        public static RxFrameworkElementEvents Events(this FrameworkElement item) => new(item);

        public static RxWindowEvents Events(this Window item) => new(item);
    }

    internal static class EventObservable
    {
        /// <summary>
        /// Subscribes to the named event of source for as long as the observable is subscribed.
        /// </summary>
        public static IObservable<TArgs> Of<TArgs>(object source, string eventName)
            => Observable.FromEventPattern<TArgs>(source, eventName).Select(pattern => pattern.EventArgs);
    }

    /// <summary>
    /// These are a subset of UIElement's events; the package has an observable for each of them,
    /// and this stub has none for the other UIElement events.
    /// </summary>
    public class RxUIElementEvents
    {
        private readonly object source;

        public RxUIElementEvents(UIElement source) => this.source = source;

        protected IObservable<TArgs> Of<TArgs>(string eventName) => EventObservable.Of<TArgs>(source, eventName);

        public IObservable<DragEventArgs> Drop => Of<DragEventArgs>(nameof(UIElement.Drop));
        public IObservable<KeyboardFocusChangedEventArgs> GotKeyboardFocus => Of<KeyboardFocusChangedEventArgs>(nameof(UIElement.GotKeyboardFocus));
        public IObservable<DependencyPropertyChangedEventArgs> IsKeyboardFocusedChanged => Of<DependencyPropertyChangedEventArgs>(nameof(UIElement.IsKeyboardFocusedChanged));
        public IObservable<DependencyPropertyChangedEventArgs> IsVisibleChanged => Of<DependencyPropertyChangedEventArgs>(nameof(UIElement.IsVisibleChanged));
        public IObservable<KeyEventArgs> KeyDown => Of<KeyEventArgs>(nameof(UIElement.KeyDown));
        public IObservable<EventArgs> LayoutUpdated => Of<EventArgs>(nameof(UIElement.LayoutUpdated));
        public IObservable<RoutedEventArgs> LostFocus => Of<RoutedEventArgs>(nameof(UIElement.LostFocus));
        public IObservable<KeyboardFocusChangedEventArgs> LostKeyboardFocus => Of<KeyboardFocusChangedEventArgs>(nameof(UIElement.LostKeyboardFocus));
        public IObservable<MouseButtonEventArgs> MouseDown => Of<MouseButtonEventArgs>(nameof(UIElement.MouseDown));
        public IObservable<MouseButtonEventArgs> MouseLeftButtonDown => Of<MouseButtonEventArgs>(nameof(UIElement.MouseLeftButtonDown));
        public IObservable<MouseButtonEventArgs> MouseLeftButtonUp => Of<MouseButtonEventArgs>(nameof(UIElement.MouseLeftButtonUp));
        public IObservable<KeyEventArgs> PreviewKeyDown => Of<KeyEventArgs>(nameof(UIElement.PreviewKeyDown));
        public IObservable<KeyboardFocusChangedEventArgs> PreviewLostKeyboardFocus => Of<KeyboardFocusChangedEventArgs>(nameof(UIElement.PreviewLostKeyboardFocus));
        public IObservable<MouseButtonEventArgs> PreviewMouseDown => Of<MouseButtonEventArgs>(nameof(UIElement.PreviewMouseDown));
        public IObservable<MouseButtonEventArgs> PreviewMouseLeftButtonDown => Of<MouseButtonEventArgs>(nameof(UIElement.PreviewMouseLeftButtonDown));
        public IObservable<MouseButtonEventArgs> PreviewMouseLeftButtonUp => Of<MouseButtonEventArgs>(nameof(UIElement.PreviewMouseLeftButtonUp));
        public IObservable<MouseEventArgs> PreviewMouseMove => Of<MouseEventArgs>(nameof(UIElement.PreviewMouseMove));
        public IObservable<MouseButtonEventArgs> PreviewMouseRightButtonDown => Of<MouseButtonEventArgs>(nameof(UIElement.PreviewMouseRightButtonDown));
        public IObservable<MouseWheelEventArgs> PreviewMouseWheel => Of<MouseWheelEventArgs>(nameof(UIElement.PreviewMouseWheel));
        public IObservable<TextCompositionEventArgs> PreviewTextInput => Of<TextCompositionEventArgs>(nameof(UIElement.PreviewTextInput));
    }

    public class RxFrameworkElementEvents : RxUIElementEvents
    {
        public RxFrameworkElementEvents(FrameworkElement source) : base(source)
        {
        }

        public IObservable<RoutedEventArgs> Loaded => Of<RoutedEventArgs>(nameof(FrameworkElement.Loaded));
        public IObservable<SizeChangedEventArgs> SizeChanged => Of<SizeChangedEventArgs>(nameof(FrameworkElement.SizeChanged));
    }

    public class RxWindowEvents : RxFrameworkElementEvents
    {
        public RxWindowEvents(Window source) : base(source)
        {
        }

        public IObservable<EventArgs> Activated => Of<EventArgs>(nameof(Window.Activated));
        public IObservable<CancelEventArgs> Closing => Of<CancelEventArgs>(nameof(Window.Closing));
        public IObservable<EventArgs> Deactivated => Of<EventArgs>(nameof(Window.Deactivated));
        public IObservable<EventArgs> LocationChanged => Of<EventArgs>(nameof(Window.LocationChanged));
        public IObservable<EventArgs> StateChanged => Of<EventArgs>(nameof(Window.StateChanged));
    }
}
