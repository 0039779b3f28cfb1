// Stand-in for ReactiveUI.Events.WPF (package not served here): the `.Events()` observables of
// types in System.Windows.Controls.
namespace System.Windows.Controls
{
    /// <summary>
    /// Only the events below exist here; the package has an observable for every public event.
    /// </summary>
    public static class EventExtensions
    {
        public static RxPasswordBoxEvents Events(this PasswordBox item) => new(item);

        public static RxScrollViewerEvents Events(this ScrollViewer item) => new(item);

        public static RxItemContainerGeneratorEvents Events(this ItemContainerGenerator item) => new(item);
    }

    public class RxPasswordBoxEvents : RxFrameworkElementEvents
    {
        public RxPasswordBoxEvents(PasswordBox source) : base(source)
        {
        }

        public IObservable<RoutedEventArgs> PasswordChanged => Of<RoutedEventArgs>(nameof(PasswordBox.PasswordChanged));
    }

    public class RxScrollViewerEvents : RxFrameworkElementEvents
    {
        public RxScrollViewerEvents(ScrollViewer source) : base(source)
        {
        }

        public IObservable<ScrollChangedEventArgs> ScrollChanged => Of<ScrollChangedEventArgs>(nameof(ScrollViewer.ScrollChanged));
    }

    public class RxItemContainerGeneratorEvents
    {
        private readonly ItemContainerGenerator source;

        public RxItemContainerGeneratorEvents(ItemContainerGenerator source) => this.source = source;

        public IObservable<EventArgs> StatusChanged => EventObservable.Of<EventArgs>(source, nameof(ItemContainerGenerator.StatusChanged));
    }
}
