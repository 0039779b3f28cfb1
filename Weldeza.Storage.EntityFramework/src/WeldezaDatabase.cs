/*
 * Sets up the app's local SQLite store through Entity Framework Core and hands out contexts over
 * it. A static setup step derives a per-install database file path, caches one connection string
 * and migrates the schema. Create builds ordinary contexts on that cached string and wires in a
 * data change notifier interceptor. OnModelCreating maps value types and collections to single
 * columns and names the join tables. A nested in-memory variant keeps one open connection shared
 * by every context it creates. The multi-save methods let one context group several saves into a
 * single transaction.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Reactive.Concurrency;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Design;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Weldeza.Shared;
using Weldeza.Shared.Analytics;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Logging;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Services;
using Weldeza.Storage.EntityFramework.Entities.Autotracking;
using Weldeza.Storage.EntityFramework.Entities.Calendar;
using Weldeza.Storage.EntityFramework.Entities.TimeEntrySuggestions;
using Weldeza.Storage.EntityFramework.Extensions;
using Weldeza.Storage.EntityFramework.Queries;
using Weldeza.Storage.EntityFramework.Utilities;
using Weldeza.Storage.Queries;

namespace Weldeza.Storage.EntityFramework
{
    using Weldeza.Storage.EntityFramework.Entities;
    using Weldeza.Storage.EntityFramework.Entities.TimeEntriesSharing;
    /// <summary>
    /// The constructor is internal, so outside this assembly contexts come from Create,
    /// InMemory.CreateContext or the design-time factory.
    /// </summary>
    public sealed class WeldezaDatabase : DbContext
    {
        /// <summary>
        /// CreateQueryFactory takes this delegate so each query can obtain a context of its own
        /// instead of sharing one instance.
        /// </summary>
        public delegate WeldezaDatabase DbContextCreator();

        /// <summary>
        /// Set once by initialize and then shared by every context built through Create; it stays
        /// null until InitializeAndMigrateIfNeeded has run.
        /// </summary>
        private static string connectionString;

        /// <summary>
        /// Each of these properties calls Set&lt;T&gt;() on every access and holds no state of its
        /// own.
        /// </summary>
        internal DbSet<Organization> Organizations => Set<Organization>();
        internal DbSet<Workspace> Workspaces => Set<Workspace>();
        internal DbSet<User> Users => Set<User>();
        internal DbSet<Tag> Tags => Set<Tag>();
        internal DbSet<Client> Clients => Set<Client>();
        internal DbSet<Project> Projects => Set<Project>();
        internal DbSet<Task> Tasks => Set<Task>();
        internal DbSet<TimeEntry> TimeEntries => Set<TimeEntry>();
        internal DbSet<AppData> AppData => Set<AppData>();
        internal DbSet<Preferences> Preferences => Set<Preferences>();
        internal DbSet<TimelineEvent> TimelineEvents => Set<TimelineEvent>();
        internal DbSet<Favorite> Favorites => Set<Favorite>();
        internal DbSet<UserAccount> UserAccounts => Set<UserAccount>();
        internal DbSet<Goal> Goals => Set<Goal>();
        internal DbSet<UserAccountGroup> UserAccountGroups => Set<UserAccountGroup>();
        internal DbSet<UnsentPostHogMessage> UnsentPostHogMessages => Set<UnsentPostHogMessage>();
        internal DbSet<AutotrackingRule> AutotrackingRules => Set<AutotrackingRule>();
        internal DbSet<AutotrackingRuleParameter> AutotrackingRulesParameters => Set<AutotrackingRuleParameter>();
        internal DbSet<UserOnboarding> UserOnboarding => Set<UserOnboarding>();
        internal DbSet<ExternalCalendarIntegration> ExternalCalendarIntegrations => Set<ExternalCalendarIntegration>();
        internal DbSet<ExternalCalendar> ExternalCalendars => Set<ExternalCalendar>();
        internal DbSet<ExternalCalendarEvent> ExternalCalendarEvents => Set<ExternalCalendarEvent>();
        internal DbSet<CalendarTimeEntrySuggestionResponse> CalendarTimeEntrySuggestionResponses =>
            Set<CalendarTimeEntrySuggestionResponse>();

        internal DbSet<SharedTimeEntryInvitation> SharedTimeEntryInvitations => Set<SharedTimeEntryInvitation>();

        /// <summary>
        /// Null whenever no multi-save transaction is open; it belongs to this context instance
        /// only.
        /// </summary>
        private IDbContextTransaction multiSaveTransaction = null;

        internal WeldezaDatabase(DbContextOptions options)
            : base(options)
        {
        }

        /// <summary>
        /// Stays null until initialize runs; afterwards it points at the file the cached connection
        /// string uses.
        /// </summary>
        public static string DatabasePath { get; private set; }

        /// <summary>
        /// The early return makes the first appDirectoryPath win: later calls with a different path
        /// are ignored for the rest of the process, and DatabasePath keeps its first value.
        /// </summary>
        private static void initialize(string appDirectoryPath)
        {
            if (connectionString != null)
                return;

            // The ToSha256 value of the app directory becomes a folder name, so installs in two
            // different directories get separate databases instead of sharing one file.
            var appDirectoryHash = appDirectoryPath.ToSha256();

            var localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            var weldezaAppData = Path.Combine(localAppData, "Weldeza Track");
            var sqliteDBDir = Path.Combine(weldezaAppData, appDirectoryHash);
            // The result is <LocalApplicationData>/Weldeza Track/<ToSha256 of the app
            // directory>/database.sqlite.
            DatabasePath = Path.Combine(sqliteDBDir, "database.sqlite");

            // SQLite can create the database file but not its folder, so the folder must exist
            // before the first connection; CreateDirectory also creates missing parents and does
            // nothing if the folder is already there.
            Directory.CreateDirectory(sqliteDBDir);
            // With Pooling off, Microsoft.Data.Sqlite does not keep closed connections in its
            // pool, so closing a connection releases the file handle.
            var connectionStringBuilder = new SqliteConnectionStringBuilder
            {
                DataSource = DatabasePath,
                Pooling = false
            };

            connectionString = connectionStringBuilder.ConnectionString;
        }

        /// <summary>
        /// Initializes the Database structure (but doesn't create a connection to the delivered DatabasePath). Also performs
        /// any needed migration at DatabasePath and migrates it to the latest version.
        /// </summary>
        /// <param name="appDirectoryPath">User AppData directory.</param>
        public static void InitializeAndMigrateIfNeeded(string appDirectoryPath)
        {
            // This must come first because the migration below and every later call to Create
            // depend on the cached connection string.
            initialize(appDirectoryPath);

            var builder = new DbContextOptionsBuilder();
            builder.UseSqlite(connectionString);

            // This temporary context is built without the change notifier interceptor and is
            // disposed as soon as Migrate has brought the file up to the latest migration.
            using (var tempContext = new WeldezaDatabase(builder.Options))
                tempContext.Database.Migrate();
        }

        /// <summary>
        /// Relies on InitializeAndMigrateIfNeeded having already run in this process, because it
        /// reads the static connection string without setting it.
        /// </summary>
        public static WeldezaDatabase Create(IDataChangeNotificationService dataChangeService)
        {
            DbContextOptions options;
            DataChangeNotifierTransactionInterceptor interceptor;
            var builder = new DbContextOptionsBuilder();
            builder.UseSqlite(connectionString);
            // AddDataChangeNotifier returns the builder and hands back the interceptor through the
            // out parameter; the null-conditional call below allows that value to be null.
            options = builder.AddDataChangeNotifier(dataChangeService, out interceptor).Options;

            var result = new WeldezaDatabase(options);
            // With Always, every SaveChanges call is wrapped in a transaction, even when it issues
            // only one command.
            result.Database.AutoTransactionBehavior = AutoTransactionBehavior.Always;
            
            // Activate the interceptor after the DbContext has been configured and its constructor has run.
            interceptor?.Activate();

            return result;
        }

        /// <summary>
        /// The type-wide converters below apply only to non-nullable properties of exactly these
        /// types. Set-typed properties are each paired with a value comparer, because default
        /// equality on a set compares references, so items added or removed in place would not be
        /// seen as changes.
        /// </summary>
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // This statement converts all the DateTimeOffset properties to UNIX milliseconds when
            // interacting with the DB. The same is not done with nullable DateTimeOffset, but is
            // rather stated explicitly on the User class. In case of need, the same can be done
            // with nullable properties.
            modelBuilder.ConvertAllPropertiesOfType(new Dictionary<Type, ValueConverter>
            {
                [typeof(DateTimeOffset)] = ValueConversions.DateTimeOffsetToUnixMilliseconds,
                [typeof(DateFormat)] = ValueConversions.DateFormatToString,
                [typeof(TimeFormat)] = ValueConversions.TimeFormatToString,
                [typeof(Email)] = ValueConversions.EmailToString,
                [typeof(TimeSpan)] = ValueConversions.TimeSpanToTicks,
                [typeof(HotKey)] = ValueConversions.HotKeyToString,
                [typeof(TimeOfDayPeriod)] = ValueConversions.TimeOfDayPeriodToString
            });

            // Organizations
            modelBuilder.Entity<Organization>().Property(o => o.Permissions)
                .HasConversion(
                    ValueConversions.OrganizationPermissionsToString,
                    new HashSetValueComparer<OrganizationPermission>()
                );

            // Time entries
            modelBuilder.Entity<TimeEntry>().Property(u => u.TagsIdsBackup).HasConversion(
                ValueConversions.IdsToString,
                new HashSetValueComparer<long>()
            );
            // Configures a many-to-many with navigations on both sides; UsingEntity fixes the name
            // of the join table, which migrations and the existing database rely on.
            modelBuilder.Entity<TimeEntry>()
                .HasMany(te => te.Tags)
                .WithMany(t => t.TimeEntries)
                .UsingEntity("TimeEntryTags");

            // Each context is keyed by the time entry it describes.
            modelBuilder.Entity<TimeEntry>().HasOne(te => te.PomodoroContext).WithOne(context => context.TimeEntry)
                .HasForeignKey<Entities.TimeEntryContext.PomodoroContext>(context => context.TimeEntryId);
            modelBuilder.Entity<TimeEntry>().HasOne(te => te.AutotrackingContext).WithOne(context => context.TimeEntry)
                .HasForeignKey<Entities.TimeEntryContext.AutotrackingContext>(context => context.TimeEntryId);

            // The set of IDs is stored in a single text column through IdsToString rather than in
            // a join table.
            modelBuilder.Entity<TimeEntry>().Property(te => te.SharedWithServerUserIds).HasConversion(
                ValueConversions.IdsToString,
                new HashSetValueComparer<long>()
            );
            // WithMany() without an argument leaves the other side with no navigation back to time
            // entries; the join table is TimeEntryInvitees.
            modelBuilder.Entity<TimeEntry>()
                .HasMany(te => te.Invitees)
                .WithMany()
                .UsingEntity("TimeEntryInvitees");
            // The backup set uses the same converter and comparer as SharedWithServerUserIds, so
            // both columns store their IDs in the same form.
            modelBuilder.Entity<TimeEntry>().Property(te => te.SharedWithServerUserIdsBackup).HasConversion(
                ValueConversions.IdsToString,
                new HashSetValueComparer<long>()
            );

            // Workspace
            modelBuilder.Entity<Workspace>().Property(w => w.Permissions)
                .HasConversion(
                    ValueConversions.WorkspacePermissionsToString,
                    new HashSetValueComparer<WorkspacePermission>()
                );
            // Same pattern as Permissions: the feature set is stored in one column and compared
            // with a set comparer.
            modelBuilder.Entity<Workspace>().Property(w => w.Features)
                .HasConversion(ValueConversions.WorkspaceFeaturesToString, new HashSetValueComparer<WorkspaceFeatureId>());

            // Other
            modelBuilder.Model.GetEntityTypes()
                .SelectMany(e => e.GetForeignKeys())
                .Where(fk => fk.DeleteBehavior == Microsoft.EntityFrameworkCore.DeleteBehavior.ClientSetNull)
                .ForEach(fk => fk.DeleteBehavior = Microsoft.EntityFrameworkCore.DeleteBehavior.SetNull);

            // Unsent PostHog messages
            modelBuilder.Entity<UnsentPostHogMessage>()
                .Property(msg => msg.Properties)
                .HasConversion(ValueConversions.DictionaryToString);

            // Onboarding flows
            modelBuilder.Entity<UserOnboarding>().HasKey(o => new { o.UserServerId, o.Flow });

            // Collections
            modelBuilder.Entity<Favorite>()
                .HasMany(f => f.Tags)
                .WithMany(t => t.Favorites)
                .UsingEntity("FavoriteTags");

            // Shared time entry invitations
            modelBuilder.Entity<SharedTimeEntryInvitation>().Property(invitation => invitation.InviteesServerIds)
                .HasConversion(ValueConversions.IdsToString, new HashSetValueComparer<long>());
            // Invitation tags have no inverse navigation on Tag and are kept in their own join
            // table, separate from the tags of time entries.
            modelBuilder.Entity<SharedTimeEntryInvitation>()
                .HasMany(te => te.Tags)
                .WithMany()
                .UsingEntity("SharedTimeEntryInvitationTags");
            // Shares the shape of TimeEntryInvitees but uses a separate join table,
            // SharedTimeEntryInvitees.
            modelBuilder.Entity<SharedTimeEntryInvitation>()
                .HasMany(te => te.Invitees)
                .WithMany()
                .UsingEntity("SharedTimeEntryInvitees");

            // Projects
            modelBuilder.Entity<Project>().Property(p => p.Permissions)
                .HasConversion(
                    ValueConversions.ProjectPermissionsToString,
                    new HashSetValueComparer<ProjectPermission>()
                );

            // Favorites
            modelBuilder.Entity<Favorite>().Property(p => p.Permissions)
                .HasConversion(
                    ValueConversions.FavoritePermissionsToString,
                    new HashSetValueComparer<FavoritePermission>()
                );

            // Users
            modelBuilder.Entity<User>().Property(u => u.AuthorizationUpdatedAt).HasConversion(ValueConversions.DateTimeOffsetToUnixMilliseconds);

            // Preferences
            modelBuilder.Entity<Preferences>().Property(e => e.ReminderDays)
                .HasConversion(ValueConversions.WeekDaysCollectionToString, new WeekDaysCollectionValueComparer());
            // The backup column uses the same converter and comparer as ReminderDays, so both
            // store the days in the same text form.
            modelBuilder.Entity<Preferences>().Property(e => e.ReminderDaysBackup)
                .HasConversion(ValueConversions.WeekDaysCollectionToString, new WeekDaysCollectionValueComparer());

            // Gives both sides a navigation, so a workspace can list its accounts and an account
            // its workspaces through WorkspaceUserAccounts.
            modelBuilder.Entity<UserAccount>()
                .HasMany(a => a.Workspaces)
                .WithMany(ws => ws.UserAccounts)
                .UsingEntity("WorkspaceUserAccounts");

            // Goals
            modelBuilder.Entity<Goal>().Property(p => p.Permissions)
                .HasConversion(
                    ValueConversions.GoalPermissionsToString,
                    new HashSetValueComparer<GoalPermission>()
                );

            // Each goal target list (projects, tasks, tags) has its own join table, and none of
            // them has a navigation back to Goal.
            modelBuilder.Entity<Goal>()
                .HasMany(g => g.Projects)
                .WithMany()
                .UsingEntity("GoalProjects");

            modelBuilder.Entity<Goal>()
                .HasMany(g => g.Tasks)
                .WithMany()
                .UsingEntity("GoalTasks");

            modelBuilder.Entity<Goal>()
                .HasMany(g => g.Tags)
                .WithMany()
                .UsingEntity("GoalTags");

            // UserAccount groups
            modelBuilder.Entity<UserAccountGroup>()
                .HasMany(ws => ws.Workspaces)
                .WithMany(a => a.UserAccountGroups)
                .UsingEntity("WorkspaceUserAccountGroups");

            // WithMany() leaves UserAccount without a navigation to its groups; only
            // UserAccountGroup.Users walks this link.
            modelBuilder.Entity<UserAccountGroup>()
                .HasMany(g => g.Users)
                .WithMany()
                .UsingEntity("UserAccountGroupUserAccounts");

            // Autotracking
            modelBuilder.Entity<AutotrackingRule>()
                .HasMany(r => r.Tags)
                .WithMany()
                .UsingEntity("AutotrackingRuleTags");
        }

        /// <summary>
        /// Passes on the context-creating delegate instead of a context instance, together with the
        /// services the factory needs.
        /// </summary>
        public static IDatabaseQueryFactory CreateQueryFactory(DbContextCreator createDbContext, IDataChangeNotificationService changeNotificationService, IScheduler scheduler, CurrentTimeProvider currentTimeProvider, IAnalyticsService analyticsService, ILog log) =>
            new DatabaseQueryFactory(createDbContext, changeNotificationService, scheduler, currentTimeProvider, analyticsService, log);

        /// <summary>
        /// A SQLite in-memory database lives only as long as a connection to it stays open. This
        /// class holds one connection open for its whole lifetime, and every context it creates
        /// uses that same connection, so they all see the same data until Dispose closes it.
        /// </summary>
        public sealed class InMemory : IDisposable
        {
            private readonly SqliteConnection connection;
            private readonly IDataChangeNotificationService dataChangeService;

            /// <summary>
            /// Guards isClosed, so Dispose and the closed check in CreateContext do not interleave.
            /// </summary>
            private readonly object access = new object();

            private bool isClosed = false;

            /// <summary>
            /// An in-memory database mainly for use in tests. Always starts from scratch.
            /// </summary>
            public InMemory(IDataChangeNotificationService dataChangeService = null)
            {
                this.dataChangeService = dataChangeService;
                var connectionStringBuilder = new SqliteConnectionStringBuilder
                {
                    DataSource = ":memory:",
                    Pooling = false
                };

                var connectionString = connectionStringBuilder.ConnectionString;

                connection = new SqliteConnection(connectionString);
                // Opening the connection here creates the empty in-memory database right away, and
                // it persists until the connection is closed.
                connection.Open();
            }

            public void Dispose()
            {
                lock (access)
                {
                    if (isClosed)
                        return;

                    // Marking the instance closed before closing the connection makes any repeated
                    // Dispose call return early without touching the connection again.
                    isClosed = true;

                    connection.Close();
                    // ReSharper disable once ConstantNullCoalescingCondition
                    connection?.Dispose();
                }
            }

            /// <summary>
            /// Only the closed check runs under the lock; building and configuring the context
            /// happen outside it.
            /// </summary>
            public WeldezaDatabase CreateContext()
            {
                lock (access)
                {
                    if (isClosed)
                        throw new InvalidOperationException("Can't create an in-memory database context after the connection has been closed.");
                }

                var builder = new DbContextOptionsBuilder<WeldezaDatabase>();
                // Passes the open connection object instead of a connection string, so every
                // context works on the same in-memory database; EF does not dispose a connection
                // that is handed to it this way.
                builder.UseSqlite(connection);
                DbContextOptions options;
                DataChangeNotifierTransactionInterceptor interceptor;
                options = builder.AddDataChangeNotifier(dataChangeService, out interceptor).Options;

                var context = new WeldezaDatabase(options);
                // EnsureCreated builds the schema straight from the model, without migrations,
                // when no tables exist; later contexts on the same connection find the schema
                // already there.
                context.Database.EnsureCreated();
                context.Database.AutoTransactionBehavior = AutoTransactionBehavior.Always;
                
                // Activate the interceptor after the DbContext has been configured and its constructor has run.
                interceptor?.Activate();
                
                return context;
            }
        }

        /// <summary>
        /// Allows only one multi-save transaction per context. SaveChanges calls made while it is
        /// open run inside this transaction instead of each starting its own.
        /// </summary>
        public void StartMultiSaveTransaction()
        {
            if (multiSaveTransaction != null)
                throw new InvalidOperationException("Multi-save transaction is already active.");

            multiSaveTransaction = Database.BeginTransaction();
        }

        public void CommitMultiSaveTransaction()
        {
            if (multiSaveTransaction == null)
                throw new InvalidOperationException("Multi-save transaction is not active.");

            // Saving here flushes any pending tracked changes into the transaction before it
            // commits. If SaveChanges throws, the field stays set, so RollbackMultiSaveTransaction
            // can still be called.
            SaveChanges();
            multiSaveTransaction.Commit();
            multiSaveTransaction = null;
        }

        public void RollbackMultiSaveTransaction()
        {
            if (multiSaveTransaction == null)
                throw new InvalidOperationException("Multi-save transaction is not active.");

            // Rolling back discards the writes from earlier SaveChanges calls, but the change
            // tracker still treats those entities as saved and unchanged.
            multiSaveTransaction.Rollback();
            multiSaveTransaction = null;
        }

        /// <summary>
        /// EF Core design-time tools use this factory to create a context when working with
        /// migrations. It derives the database path from the current working directory and migrates
        /// that database before returning.
        /// </summary>
        public class WeldezaDatabaseDesignTimeFactory : IDesignTimeDbContextFactory<WeldezaDatabase>
        {
            public WeldezaDatabase CreateDbContext(string[] args)
            {
                WeldezaDatabase.InitializeAndMigrateIfNeeded(Directory.GetCurrentDirectory());
                // Passes null for the change notification service, so whatever
                // AddDataChangeNotifier does with a null service applies here.
                return WeldezaDatabase.Create(null);
            }
        }
    }
}
