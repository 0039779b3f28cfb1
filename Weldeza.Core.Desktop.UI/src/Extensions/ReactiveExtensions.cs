/*
 * Wraps ReactiveUI and DynamicData calls: property changes as plain values, a collection binding
 * handed to a callback, and helpers that run or adapt a ReactiveCommand.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Collections.ObjectModel;
using System.Linq.Expressions;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using Weldeza.Shared.Extensions;

namespace Weldeza.Core.Desktop.UI.Extensions
{
    public static class ReactiveExtensions
    {
        public static IObservable<TValue> ObservePropertyValue<TSender, TValue>(this TSender item, Expression<Func<TSender, TValue>> property)
            => item.ObservableForProperty(property).Select(change => change.Value);

        public static IObservable<IChangeSet<T>> Bind<T>(this IObservable<IChangeSet<T>> source, Action<ReadOnlyObservableCollection<T>> action)
        {
            // The collection fills only while the returned observable is subscribed, and the
            // callback receives it before that.
            var observable = source.Bind(out var readonlyObservableCollection);
            action(readonlyObservableCollection);
            return observable;
        }

        /// <summary>
        /// Reads only the first CanExecute value; if IsTrue accepts it, execution starts and true
        /// is emitted without waiting for execution to finish, otherwise the sequence completes
        /// empty.
        /// </summary>
        public static IObservable<bool> ExecuteIfPossible<TParam, TResult>(this ReactiveCommand<TParam, TResult> command, TParam param)
        {
            return command.CanExecute
                .FirstAsync()
                .Where(CommonFunctions.IsTrue)
                .Do(async _ => await command.Execute(param));
        }

        /// <summary>
        /// Same shape, but gated on the first IsExecuting value passing IsFalse.
        /// </summary>
        public static IObservable<bool> ExecuteIfNotExecuting<TParam, TResult>(this ReactiveCommand<TParam, TResult> command, TParam param)
        {
            return command.IsExecuting
                .FirstAsync()
                .Where(CommonFunctions.IsFalse)
                .Do(async _ => await command.Execute(param));
        }

        public static Action<TParam> AsAction<TParam, TResult>(this ReactiveCommand<TParam, TResult> command)
            => param => command.Execute(param).Subscribe();
    }
}
