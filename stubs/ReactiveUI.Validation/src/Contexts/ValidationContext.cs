// Stands in for ReactiveUI.Validation.Contexts.ValidationContext (ReactiveUI.Validation package).
using System.Collections.Generic;
using System.Linq;
using ReactiveUI.Validation.Helpers;

namespace ReactiveUI.Validation.Contexts
{
    /// <summary>The rules registered on one view model; valid while every live rule is.</summary>
    public class ValidationContext
    {
        private readonly List<ValidationHelper> rules = new List<ValidationHelper>();

        public bool IsValid
        {
            get
            {
                lock (rules)
                    return rules.All(rule => rule.IsValid);
            }
        }

        internal void Add(ValidationHelper rule)
        {
            lock (rules)
                rules.Add(rule);
        }

        internal void Remove(ValidationHelper rule)
        {
            lock (rules)
                rules.Remove(rule);
        }
    }
}
