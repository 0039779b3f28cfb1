/*
 * Base for every interactor: Execute logs the expanded generic type name, runs the subclass's
 * ExecuteInteractor, and on an exception logs the name and the error before rethrowing.
 */
using System;
using Weldeza.Shared;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Logging;

namespace Weldeza.Core.Interactors
{
    public abstract class InteractorBase<T> : IInteractor<T>
    {
        private readonly ILog log;

        protected InteractorBase(ILog log)
        {
            Ensure.Argument.IsNotNull(log, nameof(log));

            this.log = log;
        }

        protected abstract T ExecuteInteractor();

        public T Execute()
        {
            var name = this.GetExpandedGenericTypeName();
            log.Info("EXEC-INT " + name);
            try
            {
                return ExecuteInteractor();
            }
            catch (Exception e)
            {
                log.Info("ERR-INT " + name);
                log.Error(e);
                // A bare throw keeps the original stack trace for callers.
                throw;
            }
        }
    }
}
