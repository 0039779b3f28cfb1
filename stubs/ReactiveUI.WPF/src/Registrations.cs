// Stand-in for ReactiveUI.WPF's platform registrations (package not served here). ReactiveUI finds
// this class by its name "ReactiveUI.Wpf.Registrations" in the assembly "ReactiveUI.Wpf" when
// RxApp starts.
using System;
using System.ComponentModel;
using System.Linq;
using Expression = System.Linq.Expressions.Expression;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;
using Splat;

namespace ReactiveUI.Wpf
{
    public class Registrations : IWantsToRegisterStuff
    {
        /// <summary>
        /// Only these two services are registered; the package also registers type converters and a
        /// data-template binding hook.
        /// </summary>
        public void Register(Action<Func<object>, Type> registerFunction)
        {
            registerFunction(() => new ActivationForViewFetcher(), typeof(IActivationForViewFetcher));
            registerFunction(() => new DependencyObjectObservableForProperty(), typeof(ICreatesObservableForProperty));

            if (!ModeDetector.InUnitTestRunner())
                RxApp.MainThreadScheduler = new DispatcherMainThreadScheduler();
        }
    }

    /// <summary>
    /// Runs work on the WPF application's dispatcher (the UI thread), posted like Rx's
    /// DispatcherScheduler; delayed work waits on a DispatcherTimer.
    /// </summary>
    internal sealed class DispatcherMainThreadScheduler : LocalScheduler
    {
        private static Dispatcher dispatcher => Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;

        public override IDisposable Schedule<TState>(TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action)
        {
            var work = new SingleAssignmentDisposable();
            var cancel = new BooleanDisposable();
            void run()
            {
                if (!cancel.IsDisposed)
                    work.Disposable = action(this, state);
            }

            var due = Scheduler.Normalize(dueTime);
            if (due == TimeSpan.Zero)
            {
                dispatcher.BeginInvoke(run);
                return new CompositeDisposable(cancel, work);
            }

            var timer = new DispatcherTimer(due, DispatcherPriority.Normal, (s, _) =>
            {
                ((DispatcherTimer)s).Stop();
                run();
            }, dispatcher);
            return new CompositeDisposable(cancel, work, Disposable.Create(timer.Stop));
        }
    }

    /// <summary>
    /// A FrameworkElement view is active while it is loaded and hit-test visible; a window stops
    /// being active when it closes.
    /// </summary>
    internal sealed class ActivationForViewFetcher : IActivationForViewFetcher
    {
        public int GetAffinityForView(Type view) => typeof(FrameworkElement).IsAssignableFrom(view) ? 10 : 0;

        public IObservable<bool> GetActivationForView(IActivatableView view)
        {
            if (view is not FrameworkElement element)
                return Observable.Empty<bool>();

            var loaded = Observable.FromEvent<RoutedEventHandler, bool>(
                h => (_, _) => h(true), h => element.Loaded += h, h => element.Loaded -= h);
            var unloaded = Observable.FromEvent<RoutedEventHandler, bool>(
                h => (_, _) => h(false), h => element.Unloaded += h, h => element.Unloaded -= h);
            var hitTestVisible = Observable.FromEvent<DependencyPropertyChangedEventHandler, bool>(
                h => (_, e) => h((bool)e.NewValue), h => element.IsHitTestVisibleChanged += h, h => element.IsHitTestVisibleChanged -= h);
            var closed = element is Window window
                ? Observable.FromEvent<EventHandler, bool>(h => (_, _) => h(false), h => window.Closed += h, h => window.Closed -= h)
                : Observable.Empty<bool>();

            return loaded.Merge(unloaded).Merge(closed)
                .StartWith(element.IsLoaded)
                .CombineLatest(hitTestVisible.StartWith(element.IsHitTestVisible), (isLoaded, isVisible) => isLoaded && isVisible)
                .DistinctUntilChanged();
        }
    }

    /// <summary>
    /// Lets WhenAnyValue observe dependency properties (found as the public static field
    /// "{Name}Property") of any DependencyObject.
    /// </summary>
    internal sealed class DependencyObjectObservableForProperty : ICreatesObservableForProperty
    {
        public int GetAffinityForObject(Type type, string propertyName, bool beforeChanged = false)
            => typeof(DependencyObject).IsAssignableFrom(type) && dependencyProperty(type, propertyName) is not null ? 4 : 0;

        public IObservable<IObservedChange<object, object>> GetNotificationForProperty(
            object sender, Expression expression, string propertyName, bool beforeChanged = false, bool suppressWarnings = false)
        {
            var type = sender.GetType();
            var descriptor = DependencyPropertyDescriptor.FromProperty(dependencyProperty(type, propertyName), type);

            return Observable.Create<IObservedChange<object, object>>(observer =>
            {
                EventHandler handler = (_, _) => observer.OnNext(new ObservedChange<object, object>(sender, expression, default));
                descriptor.AddValueChanged(sender, handler);
                return Disposable.Create(() => descriptor.RemoveValueChanged(sender, handler));
            });
        }

        private static DependencyProperty dependencyProperty(Type type, string propertyName)
            => type.GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)
                .FirstOrDefault(field => field.Name == propertyName + "Property")
                ?.GetValue(null) as DependencyProperty;
    }
}
