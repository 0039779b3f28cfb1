/*
 * Wraps a delegate as an interactor: each Execute call runs the stored function again, adding only
 * the base class's logging.
 */
using Weldeza.Shared.Logging;
using System;

namespace Weldeza.Core.Interactors
{
    internal class FunctionInteractor<T> : InteractorBase<T>
    {
        private readonly Func<T> function;

        public FunctionInteractor(ILog log, Func<T> function) : base(log)
        {
            this.function = function;
        }

        protected override T ExecuteInteractor() => function();
    }
}
