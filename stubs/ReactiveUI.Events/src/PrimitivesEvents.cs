// Stand-in for ReactiveUI.Events.WPF (package not served here): the `.Events()` observables of
// types in System.Windows.Controls.Primitives.
namespace System.Windows.Controls.Primitives
{
    /// <summary>
    /// Only a few events per type; the package exposes every public event.
    /// </summary>
    public static class EventExtensions
    {
        public static RxButtonBaseEvents Events(this ButtonBase item) => new(item);

        public static RxToggleButtonEvents Events(this ToggleButton item) => new(item);

        public static RxTextBoxBaseEvents Events(this TextBoxBase item) => new(item);

        public static RxThumbEvents Events(this Thumb item) => new(item);
    }

    public class RxButtonBaseEvents : RxFrameworkElementEvents
    {
        public RxButtonBaseEvents(ButtonBase source) : base(source)
        {
        }

        public IObservable<RoutedEventArgs> Click => Of<RoutedEventArgs>(nameof(ButtonBase.Click));
    }

    public class RxToggleButtonEvents : RxButtonBaseEvents
    {
        public RxToggleButtonEvents(ToggleButton source) : base(source)
        {
        }

        public IObservable<RoutedEventArgs> Checked => Of<RoutedEventArgs>(nameof(ToggleButton.Checked));
    }

    public class RxTextBoxBaseEvents : RxFrameworkElementEvents
    {
        public RxTextBoxBaseEvents(TextBoxBase source) : base(source)
        {
        }

        public IObservable<TextChangedEventArgs> TextChanged => Of<TextChangedEventArgs>(nameof(TextBoxBase.TextChanged));
    }

    public class RxThumbEvents : RxFrameworkElementEvents
    {
        public RxThumbEvents(Thumb source) : base(source)
        {
        }

        public IObservable<DragCompletedEventArgs> DragCompleted => Of<DragCompletedEventArgs>(nameof(Thumb.DragCompleted));
        public IObservable<DragDeltaEventArgs> DragDelta => Of<DragDeltaEventArgs>(nameof(Thumb.DragDelta));
        public IObservable<DragStartedEventArgs> DragStarted => Of<DragStartedEventArgs>(nameof(Thumb.DragStarted));
    }
}
