// Stand-in for Microsoft.Xaml.Behaviors.Wpf's Behavior and Behavior<T> (package not served here).
using System;
using System.Windows;

[assembly: System.Windows.Markup.XmlnsDefinition("http://schemas.microsoft.com/xaml/behaviors", "Microsoft.Xaml.Behaviors")]

namespace Microsoft.Xaml.Behaviors
{
    /// <summary>
    /// Adds behaviour to one element at a time: Attach hooks it up (OnAttached), Detach releases it
    /// (OnDetaching). A Freezable, so bindings on its properties resolve against the element it sits on.
    /// </summary>
    public abstract class Behavior : Freezable
    {
        private readonly Type associatedType;

        internal Behavior(Type associatedType) => this.associatedType = associatedType;

        protected DependencyObject AssociatedObject { get; private set; }

        public void Attach(DependencyObject dependencyObject)
        {
            if (dependencyObject == AssociatedObject)
                return;
            if (AssociatedObject is not null)
                throw new InvalidOperationException("The behavior is already attached to another element.");
            if (dependencyObject is not null && !associatedType.IsInstanceOfType(dependencyObject))
                throw new InvalidOperationException($"{GetType().Name} can only be attached to a {associatedType.Name}.");

            AssociatedObject = dependencyObject;
            OnAttached();
        }

        public void Detach()
        {
            OnDetaching();
            AssociatedObject = null;
        }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }

        protected override Freezable CreateInstanceCore() => (Freezable)Activator.CreateInstance(GetType());
    }

    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected Behavior() : base(typeof(T))
        {
        }

        protected new T AssociatedObject => (T)base.AssociatedObject;
    }
}
