// Stands in for ReactiveUI.Validation.Collections.IValidationText / ValidationText (ReactiveUI.Validation package).
using System.Collections;
using System.Collections.Generic;

namespace ReactiveUI.Validation.Collections
{
    /// <summary>The messages of a validation state.</summary>
    public interface IValidationText : IEnumerable<string>
    {
    }

    internal class ValidationText : IValidationText
    {
        private readonly IReadOnlyList<string> messages;

        internal ValidationText(IReadOnlyList<string> messages) => this.messages = messages;

        public IEnumerator<string> GetEnumerator() => messages.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
