/*
 * Runs a database query chosen by the caller: the selector picks an IQuery<T> from the factory,
 * and each execution calls it again and runs the query once. T can itself be a Task when the query
 * is asynchronous.
 */
using System;
using Weldeza.Shared;
using Weldeza.Storage.Queries;
using Weldeza.Shared.Logging;

namespace Weldeza.Core.Interactors.AutoComplete;

internal class ExecuteDatabaseQueryInteractor<T> : InteractorBase<T>
{
    private readonly IDatabaseQueryFactory databaseQueryFactory;
    private readonly Func<IDatabaseQueryFactory, IQuery<T>> querySelector;

    public ExecuteDatabaseQueryInteractor(
        ILog log,
        IDatabaseQueryFactory databaseQueryFactory,
        Func<IDatabaseQueryFactory, IQuery<T>> querySelector)
        : base(log)
    {
        this.databaseQueryFactory = databaseQueryFactory;
        this.querySelector = querySelector;
    }

    protected override T ExecuteInteractor()
        => querySelector(databaseQueryFactory).Execute();
}
