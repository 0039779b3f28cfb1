/*
 * Declares three TryHandle checks, for deprecation, unauthorized and no-workspace errors, each
 * returning a bool, plus a DeprecatedErrorReceived observable.
 */
using System;
using System.Reactive;

namespace Weldeza.Core.Services
{
    public interface IErrorHandlingService
    {
        IObservable<Unit> DeprecatedErrorReceived { get; }

        bool TryHandleDeprecationError(Exception error);

        bool TryHandleUnauthorizedError(Exception error);

        bool TryHandleNoWorkspaceError(Exception error);
    }
}
