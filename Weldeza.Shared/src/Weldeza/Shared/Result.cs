using System;

namespace Weldeza.Shared
{
    /// <summary>
    /// The outcome of an operation: a success value or a failure.
    /// </summary>
    public sealed class Result<TSuccess, TFailure>
    {
        private readonly TSuccess success;

        public bool IsSuccess { get; }

        public bool IsFailure => !IsSuccess;

        public TFailure Error { get; }

        private Result(TSuccess success, TFailure error, bool isSuccess)
        {
            this.success = success;
            Error = error;
            IsSuccess = isSuccess;
        }

        public static Result<TSuccess, TFailure> WithSuccess(TSuccess success) => new(success, default, true);

        public static Result<TSuccess, TFailure> WithFailure(TFailure failure) => new(default, failure, false);

        public static implicit operator Result<TSuccess, TFailure>(TSuccess success) => WithSuccess(success);

        public static implicit operator Result<TSuccess, TFailure>(TFailure failure) => WithFailure(failure);

        public TResult Select<TResult>(Func<TSuccess, TResult> onSuccess, Func<TFailure, TResult> onFailure)
            => IsSuccess ? onSuccess(success) : onFailure(Error);

        /// <summary>
        /// Runs the action on a failure and returns this result either way.
        /// </summary>
        public Result<TSuccess, TFailure> OnError(Action<TFailure> action)
        {
            if (IsFailure) action(Error);
            return this;
        }
    }
}
