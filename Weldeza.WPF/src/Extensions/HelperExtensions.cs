using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using ReactiveUI;
using ReactiveUI.Validation.Abstractions;
using Weldeza.Core.Desktop.UI.ViewModels.Autotracking;
using Weldeza.Shared.Extensions;
using System.Web;

namespace Weldeza.WPF.Extensions
{
    /// <summary>
    /// Small helpers of the views: number parsing of text fields, link query strings, and
    /// subscriptions that run an action when they end.
    /// </summary>
    public static class HelperExtensions
    {
        public static int AsIntOr(this string text, int fallback)
            => int.TryParse(text?.Trim(), out var value) ? value : fallback;

        /// <summary>
        /// Whole hours and minutes, as "2:05".
        /// </summary>
        public static string ToHoursAndMinutes(this TimeSpan time)
            => $"{(int)time.TotalHours}:{time.Minutes:00}";

        public static int AsIntOrDefault(this string text)
            => text.AsIntOr(default);

        /// <summary>
        /// The query of a link as names and decoded values; a name given twice keeps its first value.
        /// </summary>
        public static Dictionary<string, string> GetQueryStringParameters(this Uri uri)
        {
            var query = HttpUtility.ParseQueryString(uri.Query);
            return query.AllKeys
                .Where(key => key != null)
                .ToDictionary(key => key, key => query.GetValues(key)?.FirstOrDefault() ?? "");
        }

        /// <summary>
        /// Each item gets the action; an item that throws does not stop the others.
        /// </summary>
        public static void SafeForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
            {
                try
                {
                    action(item);
                }
                catch
                {
                    // One failing item must not keep the rest from running.
                }
            }
        }

        /// <summary>
        /// Adds the subscription to the composite; when the composite is disposed the action runs too.
        /// </summary>
        public static IDisposable DisposeWith(this IDisposable subscription, CompositeDisposable composite, Action onDispose)
        {
            composite.Add(subscription);
            composite.Add(Disposable.Create(onDispose));
            return subscription;
        }

        /// <summary>
        /// Every value the source gives is set on the validated property until the composite ends.
        /// </summary>
        public static void BindTo<T, TViewModel>(this IObservable<T> source,
            PropertyWithValidation<T, TViewModel> property, CompositeDisposable disposable)
            where TViewModel : IValidatableViewModel, IReactiveObject
            => source.Subscribe(property.Set).DisposeWith(disposable);

        /// <summary>
        /// Fires whenever any of the sources gives a value.
        /// </summary>
        public static IObservable<Unit> WhenAny<T1, T2, T3, T4>(this IObservable<T1> first,
            IObservable<T2> second, IObservable<T3> third, IObservable<T4> fourth)
            => Observable.Merge(first.SelectUnit(), second.SelectUnit(), third.SelectUnit(), fourth.SelectUnit());

        /// <summary>
        /// Hands the task's result to the action once the task is done.
        /// </summary>
        public static async Task Apply<T>(this Task<T> task, Action<T> action)
            => action(await task);
    }
}
