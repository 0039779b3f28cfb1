/*
 * Marks each routed event passing through an observable as handled.
 */
using System;
using System.Reactive.Linq;
using System.Windows;

namespace Weldeza.WPF.Extensions
{
    internal static class RoutedEventArgsExtensions
    {
        public static IObservable<T> DoHandleEvent<T>(this IObservable<T> observable) where T : RoutedEventArgs
            => observable.Do(args => args.Handled = true);
    }
}
