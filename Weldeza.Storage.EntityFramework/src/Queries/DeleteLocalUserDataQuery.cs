/*
 * Clears local user data in a single SaveChanges, keeping the app data entries whose keys are
 * listed in AppDataPersistence.PersistBetweenLogins.
 */
using System;
using System.Linq;
using System.Reactive;
using Weldeza.Shared;
using Weldeza.Shared.Models;
using Weldeza.Storage.EntityFramework.Extensions;

namespace Weldeza.Storage.EntityFramework.Queries
{
    internal class DeleteLocalUserDataQuery : DbQuery<Unit>
    {
        /// <summary>
        /// Converted to strings once, when the type is initialized, because stored AppData keys are
        /// compared as strings.
        /// </summary>
        private static readonly string[] appDataKeysToPersistBetweenLogins =
            AppDataPersistence.PersistBetweenLogins.Select(key => key.ToString()).ToArray();

        public DeleteLocalUserDataQuery(DbQueryContext context)
            : base(context)
        {
        }

        protected override Unit ExecuteQuery()
        {
            using var dbContext = CreateDbContext();

            // These four sets go through MarkForDeletion, while the sets below are removed with
            // RemoveRange. Nothing is written until SaveChanges.
            dbContext.Organizations.MarkForDeletion(dbContext);
            dbContext.Workspaces.MarkForDeletion(dbContext);
            dbContext.TimelineEvents.MarkForDeletion(dbContext);
            // Only rows whose key is not in the persist list are passed on, so the listed keys
            // survive this query.
            dbContext.AppData.Where(appData => !appDataKeysToPersistBetweenLogins.Contains(appData.Key))
                .MarkForDeletion(dbContext);

            dbContext.Preferences.RemoveRange(dbContext.Preferences);
            dbContext.Users.RemoveRange(dbContext.Users);
            dbContext.AutotrackingRulesParameters.RemoveRange(dbContext.AutotrackingRulesParameters);
            dbContext.AutotrackingRules.RemoveRange(dbContext.AutotrackingRules);
            dbContext.ExternalCalendarIntegrations.RemoveRange(dbContext.ExternalCalendarIntegrations);
            dbContext.CalendarTimeEntrySuggestionResponses.RemoveRange(dbContext.CalendarTimeEntrySuggestionResponses);

            dbContext.SaveChanges();

            return Unit.Default;
        }
    }
}
