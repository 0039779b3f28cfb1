using System;

namespace Weldeza.Shared
{
    /// <summary>
    /// Holds exactly one of two values.
    /// </summary>
    public sealed class Either<TLeft, TRight>
    {
        private readonly TLeft left;
        private readonly TRight right;
        private readonly bool isLeft;

        /// <summary>
        /// Only WithLeft and WithRight call this, so isLeft decides which field counts; the other
        /// holds default.
        /// </summary>
        private Either(TLeft left, TRight right, bool isLeft)
        {
            this.left = left;
            this.right = right;
            this.isLeft = isLeft;
        }

        public static Either<TLeft, TRight> WithLeft(TLeft left) => new(left, default, true);

        public static Either<TLeft, TRight> WithRight(TRight right) => new(default, right, false);

        /// <summary>
        /// When TLeft and TRight are the same type, these conversions are ambiguous; call WithLeft
        /// or WithRight instead.
        /// </summary>
        public static implicit operator Either<TLeft, TRight>(TLeft left) => WithLeft(left);

        public static implicit operator Either<TLeft, TRight>(TRight right) => WithRight(right);

        public TResult Match<TResult>(Func<TLeft, TResult> onLeft, Func<TRight, TResult> onRight)
            => isLeft ? onLeft(left) : onRight(right);

        /// <summary>
        /// A null value prints as an empty string.
        /// </summary>
        public override string ToString() => isLeft ? $"{left}" : $"{right}";
    }
}
