/*
 * Watches a DbContext's change tracker during a database transaction and, once the transaction
 * commits, tells a notification service which kinds of data were added, modified or deleted.
 * Creating a savepoint and starting a commit each trigger a scan. A scan sets a flag for each
 * entity type and keeps a projected copy of a changed user and of changed preferences. Flags only
 * accumulate between scans. After commit the matching report methods are called and all state is
 * cleared, while a rollback clears it without reporting. Scanning does nothing until Activate has
 * been called on the instance.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Diagnostics;
using System.Data.Common;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Weldeza.Shared.Models.Services;
using Weldeza.Storage.EntityFramework.Entities;
using Weldeza.Storage.EntityFramework.Entities.Calendar;
using Weldeza.Storage.EntityFramework.Entities.TimeEntriesSharing;
using Weldeza.Storage.EntityFramework.Entities.TimeEntrySuggestions;
using Weldeza.Storage.EntityFramework.Mappings;

namespace Weldeza.Storage.EntityFramework;

public class DataChangeNotifierTransactionInterceptor : DbTransactionInterceptor
{
    /// <summary>
    /// Each flag stays true from the first scan that sees a changed entity of its type until the
    /// transaction ends, even if later scans find none.
    /// </summary>
    private bool timeEntriesChanged;
    private bool projectsChanged;
    private bool tasksChanged;
    private bool clientsChanged;
    private bool tagsChanged;
    private bool workspacesChanged;
    private bool favoritesChanged;
    private bool externalCalendarIntegrationsChanged;
    private bool calendarTimeEntrySuggestionResponsesChanged;
    private bool sharedTimeEntryInvitationsChanged;
    private bool goalsChanged;
    /// <summary>
    /// Shared-model copies of the changed user and preferences; null means none has been seen in
    /// this transaction.
    /// </summary>
    private Shared.Models.User changedUser;
    private Shared.Models.Preferences changedPreferences;
    /// <summary>
    /// Set only by Activate and never cleared here, so once enabled, scanning stays on for the
    /// lifetime of this instance.
    /// </summary>
    private bool isActive;

    private readonly IDataChangeNotificationService dataChangeService;

    public DataChangeNotifierTransactionInterceptor(IDataChangeNotificationService dataChangeService)
    {
        this.dataChangeService = dataChangeService;
    }

    public override InterceptionResult CreatingSavepoint(
        DbTransaction transaction,
        TransactionEventData eventData,
        InterceptionResult result
    )
    {
        // The scan runs before the savepoint is created, and the result is passed through
        // unchanged, so this hook never blocks or alters the savepoint.
        detectChanges(eventData.Context);
        return result;
    }

    public override ValueTask<InterceptionResult> CreatingSavepointAsync(
        DbTransaction transaction,
        TransactionEventData eventData,
        InterceptionResult result,
        CancellationToken cancellationToken = default
    )
    {
        detectChanges(eventData.Context);
        return new ValueTask<InterceptionResult>(result);
    }

    public override InterceptionResult TransactionCommitting(
        DbTransaction transaction,
        TransactionEventData eventData,
        InterceptionResult result
    )
    {
        // A last scan just before commit adds anything not seen at earlier savepoints;
        // TransactionCommitted then reads the flags.
        detectChanges(eventData.Context);
        return result;
    }

    public override void TransactionCommitted(DbTransaction transaction, TransactionEndEventData eventData)
    {
        // The null-conditional calls mean that with no notification service every report is
        // skipped, but the flags are still reset.
        if (workspacesChanged) dataChangeService?.ReportWorkspaceChanges();
        if (timeEntriesChanged) dataChangeService?.ReportTimeEntriesChanges();
        if (projectsChanged) dataChangeService?.ReportProjectsChanges();
        if (tasksChanged) dataChangeService?.ReportTasksChanges();
        if (clientsChanged) dataChangeService?.ReportClientsChanges();
        if (tagsChanged) dataChangeService?.ReportTagsChanges();
        if (favoritesChanged) dataChangeService?.ReportFavoritesChanges();
        if (externalCalendarIntegrationsChanged) dataChangeService?.ReportExternalCalendarIntegrationsChanges();
        if (changedUser != null) dataChangeService?.ReportUserChanges(changedUser);
        if (changedPreferences != null) dataChangeService?.ReportPreferencesChanges(changedPreferences);
        if (calendarTimeEntrySuggestionResponsesChanged) dataChangeService?.ReportCalendarTimeEntrySuggestionResponsesChanges();
        if (sharedTimeEntryInvitationsChanged) dataChangeService?.ReportSharedTimeEntryInvitationsChanges();
        if (goalsChanged) dataChangeService?.ReportGoalsChanges();

        // Reset so the next transaction starts empty; a rollback clears the flags the same way.
        resetFlags();
    }

    public override void TransactionRolledBack(DbTransaction transaction, TransactionEndEventData eventData)
    {
        // Discarded work produces no notifications, and anything flagged in earlier scans is
        // dropped.
        resetFlags();
    }

    public override System.Threading.Tasks.Task TransactionRolledBackAsync(
        DbTransaction transaction,
        TransactionEndEventData eventData,
        CancellationToken cancellationToken = default
    )
    {
        resetFlags();
        return System.Threading.Tasks.Task.CompletedTask;
    }

    private void resetFlags()
    {
        timeEntriesChanged = false;
        projectsChanged = false;
        tasksChanged = false;
        clientsChanged = false;
        tagsChanged = false;
        workspacesChanged = false;
        favoritesChanged = false;
        externalCalendarIntegrationsChanged = false;
        changedUser = null;
        changedPreferences = null;
        calendarTimeEntrySuggestionResponsesChanged = false;
        sharedTimeEntryInvitationsChanged = false;
        goalsChanged = false;
    }

    public void Activate()
    {
        isActive = true;
    }

    /// <summary>
    /// Short-circuits once the flag is true. For example, a Project seen as Added at a savepoint
    /// keeps projectsChanged true even if the commit scan finds only Unchanged projects, and the
    /// tracker is not queried for that type again.
    /// </summary>
    private void updateIfChanged<T>(DbContext db, ref bool value)
        where T : class
        => value = value || hasChanged<T>(db);

    private void detectChanges(DbContext db)
    {
        if (!isActive)
            return;

        updateIfChanged<TimeEntry>(db, ref timeEntriesChanged);
        updateIfChanged<Project>(db, ref projectsChanged);
        updateIfChanged<Entities.Task>(db, ref tasksChanged);
        updateIfChanged<Client>(db, ref clientsChanged);
        updateIfChanged<Tag>(db, ref tagsChanged);
        updateIfChanged<Workspace>(db, ref workspacesChanged);
        updateIfChanged<Favorite>(db, ref favoritesChanged);
        updateIfChanged<ExternalCalendarIntegration>(db, ref externalCalendarIntegrationsChanged);
        updateIfChanged<CalendarTimeEntrySuggestionResponse>(db, ref calendarTimeEntrySuggestionResponsesChanged);
        updateIfChanged<SharedTimeEntryInvitation>(db, ref sharedTimeEntryInvitationsChanged);
        updateIfChanged<Goal>(db, ref goalsChanged);

        // Only the first changed User entry is taken. A later scan replaces changedUser only when
        // it finds another changed one, so a null result keeps the earlier copy.
        var userEntryState = db.ChangeTracker.Entries<User>().FirstOrDefault(isEntityInChangedState);
        var user = userEntryState?.Entity?.ProjectTo<Shared.Models.User>();
        if (user != null)
            changedUser = user;

        var preferencesEntryState = db.ChangeTracker.Entries<Preferences>().FirstOrDefault(isEntityInChangedState);
        var preferences = preferencesEntryState?.Entity?.ProjectTo<Shared.Models.Preferences>();
        if (preferences != null)
            changedPreferences = preferences;
    }

    private bool hasChanged<T>(DbContext db)
        where T : class
        => db.ChangeTracker.Entries<T>().Any(isEntityInChangedState);

    /// <summary>
    /// Unchanged, Detached and any other state count as not changed.
    /// </summary>
    private static bool isEntityInChangedState<T>(EntityEntry<T> entity)
        where T : class
        => entity.State switch
        {
            EntityState.Added => true,
            EntityState.Deleted => true,
            EntityState.Modified => true,
            _ => false,
        };
}
