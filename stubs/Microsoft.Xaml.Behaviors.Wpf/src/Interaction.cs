// Stand-in for Microsoft.Xaml.Behaviors.Wpf's Interaction.Behaviors attached collection (package
// not served here).
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;

namespace Microsoft.Xaml.Behaviors
{
    public static class Interaction
    {
        /// <summary>
        /// Registered under another name than "Behaviors" so XAML adds to the collection from
        /// GetBehaviors instead of replacing it.
        /// </summary>
        private static readonly DependencyProperty BehaviorsProperty =
            DependencyProperty.RegisterAttached("ShadowBehaviors", typeof(BehaviorCollection), typeof(Interaction),
                new FrameworkPropertyMetadata(null, (d, e) => ((BehaviorCollection)e.NewValue)?.AttachTo(d)));

        public static BehaviorCollection GetBehaviors(DependencyObject obj)
        {
            if (obj.GetValue(BehaviorsProperty) is not BehaviorCollection behaviors)
            {
                behaviors = new BehaviorCollection();
                obj.SetValue(BehaviorsProperty, behaviors);
            }

            return behaviors;
        }
    }

    /// <summary>
    /// The behaviors of one element: each is attached to the element when it is added (or when the
    /// collection reaches the element) and detached when it is removed.
    /// </summary>
    public sealed class BehaviorCollection : FreezableCollection<Behavior>
    {
        private readonly List<Behavior> attached = new();
        private DependencyObject owner;

        public BehaviorCollection() => ((INotifyCollectionChanged)this).CollectionChanged += (_, _) => synchronize();

        internal void AttachTo(DependencyObject element)
        {
            owner = element;
            synchronize();
        }

        private void synchronize()
        {
            if (owner is null)
                return;

            foreach (var behavior in attached.Except(this).ToList())
            {
                behavior.Detach();
                attached.Remove(behavior);
            }

            foreach (var behavior in this.Except(attached).ToList())
            {
                behavior.Attach(owner);
                attached.Add(behavior);
            }
        }

        protected override Freezable CreateInstanceCore() => new BehaviorCollection();
    }
}
