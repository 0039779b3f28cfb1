/*
 * Replaces the stored external calendar data with the supplied integrations, calendars and events.
 * Within one multi-save transaction, it deletes all existing integrations, then maps each supplied
 * model to a new entity and adds it.
 */
using System.Reactive;
using System.Collections.Generic;
using Weldeza.Shared.Extensions;
using Weldeza.Storage.EntityFramework.Entities.Calendar;
using Weldeza.Storage.EntityFramework.Mappings;
using Weldeza.Shared.Models.Calendar;

namespace Weldeza.Storage.EntityFramework.Queries.Calendar
{
    sealed class UpdateExternalCalendarsQuery : DbQuery<Unit>
    {
        /// <summary>
        /// These sequences are stored as given, not copied, and each is enumerated once when the
        /// query executes.
        /// </summary>
        private readonly IEnumerable<IExternalCalendarIntegration> integrations;
        private readonly IEnumerable<IExternalCalendar> calendars;
        private readonly IEnumerable<IExternalCalendarEvent> events;

        public UpdateExternalCalendarsQuery(DbQueryContext context, IEnumerable<IExternalCalendarIntegration> integrations, IEnumerable<IExternalCalendar> calendars, IEnumerable<IExternalCalendarEvent> events)
            : base(context)
        {
            this.integrations = integrations;
            this.calendars = calendars;
            this.events = events;
        }

        protected override Unit ExecuteQuery()
        {
            using (var db = CreateDbContext())
            {
                // The steps run between the transaction start and commit. Removal comes first, and
                // integrations and calendars are added before the events that refer to them.
                db.StartMultiSaveTransaction();

                removeIntegrations(db);
                addIntegrations(db);
                addCalendars(db);
                addEvents(db);

                db.CommitMultiSaveTransaction();
            }

            return Unit.Default;
        }

        private void removeIntegrations(WeldezaDatabase db)
        {
            // One event's integration might be in the database but not in the integrations array.
            db.RemoveRange(db.ExternalCalendarIntegrations);
            // This saves right away, so the deletions are flushed before any new entities are
            // tracked.
            db.SaveChanges();
        }

        private void addIntegrations(WeldezaDatabase db)
            => integrations.ForEach(integration => addIntegration(db, integration));

        private void addIntegration(WeldezaDatabase db, IExternalCalendarIntegration integration)
        {
            // Each model becomes a fresh entity. An empty sequence adds nothing for that table.
            var entity = ModelMapping.ProjectTo<Entities.Calendar.ExternalCalendarIntegration>(integration);
            db.ExternalCalendarIntegrations.Add(entity);
        }


        private void addCalendars(WeldezaDatabase db)
            => calendars.ForEach(calendar => addCalendar(db, calendar));

        private void addCalendar(WeldezaDatabase db, IExternalCalendar calendar)
        {
            var entity = ModelMapping.ProjectTo<Entities.Calendar.ExternalCalendar>(calendar);
            db.ExternalCalendars.Add(entity);
        }

        /// <summary>
        /// Events are added last because each one points to a calendar added in the previous step.
        /// </summary>
        private void addEvents(WeldezaDatabase db)
            => events.ForEach(@event => addEvent(db, @event));

        private void addEvent(WeldezaDatabase db, IExternalCalendarEvent @event)
        {
            var entity = ModelMapping.ProjectTo<Entities.Calendar.ExternalCalendarEvent>(@event);
            db.ExternalCalendarEvents.Add(entity);
        }
    }
}
