/*
 * Adds Where and Include calls that apply only when a condition holds, so optional filters and
 * eager loads can be chained without if-statements. When the condition is false, the query is
 * returned unchanged.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Linq.Expressions;

namespace Weldeza.Storage.EntityFramework.Extensions
{
    internal static class QueryableExtensions
    {
        /// <summary>
        /// The Func overloads call the condition once, when the query is built, not when it runs.
        /// </summary>
        public static IQueryable<T> ConditionalWhere<T>(this IQueryable<T> query, Expression<Func<T, bool>> predicate, Func<bool> condition)
            => query.ConditionalWhere(predicate, condition());

        public static IQueryable<T> ConditionalWhere<T>(this IQueryable<T> query, Expression<Func<T, bool>> predicate, bool condition)
            => condition ? query.Where(predicate) : query;

        public static IQueryable<T> ConditionalInclude<T, TProperty>(this IQueryable<T> query, Expression<Func<T, TProperty>> includeExpression, Func<bool> condition)
            where T : class
            => query.ConditionalInclude(includeExpression, condition());

        public static IQueryable<T> ConditionalInclude<T, TProperty>(this IQueryable<T> query, Expression<Func<T, TProperty>> includeExpression, bool condition)
            where T : class
            => condition ? query.Include(includeExpression) : query;

        public static IQueryable<T> ConditionalInclude<T>(this IQueryable<T> query, string includePath, Func<bool> condition)
            where T : class
            => query.ConditionalInclude(includePath, condition());

        /// <summary>
        /// Takes the navigation path as a string, for paths that a lambda cannot express.
        /// </summary>
        public static IQueryable<T> ConditionalInclude<T>(this IQueryable<T> query, string includePath, bool condition)
            where T : class
        {
            query = condition ? query.Include(includePath) : query;

            return query;
        }
    }
}
