// Stands in for ReactiveUI.Fody.Helpers.ObservableAsPropertyExtensions (ReactiveUI.Fody package).
using System;
using System.Linq.Expressions;
using System.Reactive.Concurrency;
using System.Reflection;

namespace ReactiveUI.Fody.Helpers
{
    public static class ObservableAsPropertyExtensions
    {
        /// <summary>
        /// Builds the ObservableAsPropertyHelper for an [ObservableAsProperty] property and stores it in the
        /// <c>$Property</c> field the weaver added, which the woven getter reads.
        /// </summary>
        public static ObservableAsPropertyHelper<TRet> ToPropertyEx<TObj, TRet>(
            this IObservable<TRet> item,
            TObj source,
            Expression<Func<TObj, TRet>> property,
            bool deferSubscription = false,
            IScheduler scheduler = null)
            where TObj : ReactiveObject
        {
            var member = property.Body.GetMemberInfo();
            var field = member.DeclaringType.GetField("$" + member.Name, BindingFlags.Instance | BindingFlags.NonPublic)
                ?? throw new InvalidOperationException(
                    $"{member.DeclaringType}.{member.Name} has no woven helper field: mark it [ObservableAsProperty] and enable the weaver.");

            // Subscribed only once the field holds the helper, so a value the source emits at once is
            // already readable through the getter when its change notification goes out.
            var helper = item.ToProperty(source, property, deferSubscription: true, scheduler);
            field.SetValue(source, helper);
            if (!deferSubscription)
                _ = helper.Value;
            return helper;
        }
    }
}
