// Stands in for ReactiveUI.Fody.Helpers.ObservableAsPropertyAttribute (ReactiveUI.Fody package).
using System;

namespace ReactiveUI.Fody.Helpers
{
    /// <summary>
    /// The weaver adds a field <c>$Property</c> of type ObservableAsPropertyHelper&lt;T&gt; and makes the
    /// getter return its Value (the default value while ToPropertyEx has not fed it).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ObservableAsPropertyAttribute : Attribute
    {
    }
}
