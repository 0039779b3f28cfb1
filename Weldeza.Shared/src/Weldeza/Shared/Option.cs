using System;
using System.Collections.Generic;

namespace Weldeza.Shared
{
    /// <summary>
    /// A value that may be missing. default(Option&lt;T&gt;) is None; a null reference converts to
    /// None as well.
    /// </summary>
    public readonly struct Option<T> : IEquatable<Option<T>>
    {
        private readonly T value;

        public bool HasValue { get; }

        public static Option<T> None => default;

        private Option(T value)
        {
            this.value = value;
            // A null value gives None. For a value type HasValue is always true here, so 0 becomes
            // Some(0), while default(Option<int>) stays None.
            HasValue = value != null;
        }

        public static implicit operator Option<T>(T value) => new(value);

        public static implicit operator Option<T>(NothingOption _) => default;

        /// <summary>
        /// The result converts implicitly, so a selector that returns null gives None.
        /// </summary>
        public Option<TOut> Select<TOut>(Func<T, TOut> selector)
            => HasValue ? selector(value) : Option<TOut>.None;

        public Option<TOut> SelectMany<TOut>(Func<T, Option<TOut>> selector)
            => HasValue ? selector(value) : Option<TOut>.None;

        public T ValueOr(T fallback) => HasValue ? value : fallback;

        public Option<T> Or(Option<T> other) => HasValue ? this : other;

        /// <summary>
        /// Either action may be null, and a null action is skipped.
        /// </summary>
        public void Match(Action<T> some, Action none)
        {
            if (HasValue) some?.Invoke(value);
            else none?.Invoke();
        }

        /// <summary>
        /// Unlike the Action overload, both functions must be non-null.
        /// </summary>
        public TResult Match<TResult>(Func<T, TResult> some, Func<TResult> none)
            => HasValue ? some(value) : none();

        /// <summary>
        /// Combines two options: both present, only this one, only the other one; None when
        /// neither has a value.
        /// </summary>
        public Option<TResult> MatchCombined<TResult>(
            Option<T> other, Func<T, T, TResult> both, Func<T, TResult> onlyThis, Func<T, TResult> onlyOther)
            => (HasValue, other.HasValue) switch
            {
                (true, true) => both(value, other.value),
                (true, false) => onlyThis(value),
                (false, true) => onlyOther(other.value),
                _ => Option<TResult>.None
            };

        /// <summary>
        /// Two Nones are equal. The held value is compared only when both are present.
        /// </summary>
        public bool Equals(Option<T> other)
            => HasValue == other.HasValue && (!HasValue || EqualityComparer<T>.Default.Equals(value, other.value));

        public override bool Equals(object obj) => obj is Option<T> other && Equals(other);

        /// <summary>
        /// Every None hashes to 0, consistent with all Nones being equal.
        /// </summary>
        public override int GetHashCode() => HasValue ? EqualityComparer<T>.Default.GetHashCode(value) : 0;

        public static bool operator ==(Option<T> left, Option<T> right) => left.Equals(right);

        public static bool operator !=(Option<T> left, Option<T> right) => !left.Equals(right);

        public override string ToString() => HasValue ? $"Some({value})" : "None";
    }

    /// <summary>
    /// The untyped None, convertible to any Option&lt;T&gt;.
    /// </summary>
    public readonly struct NothingOption
    {
    }

    public static class Option
    {
        public static NothingOption None => default;

        /// <summary>
        /// A null reference gives None.
        /// </summary>
        public static Option<T> FromNullable<T>(T value) where T : class => value;

        /// <summary>
        /// A Nullable without a value gives None; otherwise the value is unwrapped.
        /// </summary>
        public static Option<T> FromNullable<T>(T? value) where T : struct
            => value.HasValue ? value.Value : Option<T>.None;
    }
}
