using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Weldeza.Shared;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Logging;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Analytics;
using Weldeza.Shared.Models.DTO;
using Weldeza.Shared.Models.Networking;
using Weldeza.Shared.Models.Networking.TimeEntriesSharing;
using Weldeza.Shared.Models.Services;
using Weldeza.Shared.Models.Sync;
using Weldeza.Storage.EntityFramework;
using Weldeza.Storage.Queries;
using Xunit;

namespace Weldeza.Tests
{
    /// <summary>
    /// The storage layer as the program starts it: InitializeAndMigrateIfNeeded on a database file
    /// of its own, then queries through the DatabaseQueryFactory that CreateQueryFactory returns.
    /// </summary>
    public class StorageTests : IClassFixture<StorageTests.Installation>
    {
        private static readonly DateTimeOffset now = new(2026, 3, 2, 9, 30, 0, TimeSpan.Zero);
        private readonly Installation installation;

        public StorageTests(Installation installation)
        {
            this.installation = installation;
        }

        private IDatabaseQueryFactory database => installation.Database;

        [Fact]
        public async Task StoresAWorkspaceProjectTagsAndATimeEntryAndReadsThemBackWithTheirRelations()
        {
            var (workspace, project, tags, timeEntry) = await createWorkspaceWithTrackedTime("Bridge");

            var stored = (await database.TimeEntries.GetAllVisible(false).Execute()).Single(te => te.Id == timeEntry.Id);

            Assert.Equal("Drawing the bridge", stored.Description);
            Assert.Equal(5400, stored.Duration);
            Assert.Equal(workspace.Id, stored.Workspace.Id);
            Assert.Equal("Bridge", stored.Project.Name);
            Assert.Equal(tags.Select(t => t.Id).Order(), stored.TagsIds.Order());
            Assert.Equal(new[] { "Bridge design", "Bridge review" }, stored.Tags.Select(t => t.Name).Order());
            Assert.Equal(SyncStatus.SyncNeeded, stored.SyncStatus);
            Assert.Contains(await database.Projects.Get().Execute(), p => p.Id == project.Id && p.WorkspaceId == workspace.Id);
        }

        [Fact]
        public async Task ASecondStartOnTheSameFileMigratesNothingAndKeepsTheData()
        {
            var (_, _, _, timeEntry) = await createWorkspaceWithTrackedTime("Harbour");
            var appliedBefore = appliedMigrations();

            WeldezaDatabase.InitializeAndMigrateIfNeeded(installation.Directory);

            using (var context = WeldezaDatabase.Create(null))
                Assert.Empty(Microsoft.EntityFrameworkCore.RelationalDatabaseFacadeExtensions.GetPendingMigrations(context.Database));
            Assert.Equal(appliedBefore, appliedMigrations());
            Assert.Equal(3, appliedBefore.Length);
            var restarted = installation.CreateQueryFactory();
            var stored = await restarted.Entities.GetById<TimeEntry>(timeEntry.Id).Execute();
            Assert.Equal("Drawing the harbour", stored.Description);
        }

        [Fact]
        public async Task PushPreparesTheUnsyncedEntitiesAndItsResultMarksThemSyncedWithTheirServerIds()
        {
            var (workspace, project, tags, timeEntry) = await createWorkspaceWithTrackedTime("Tower");

            var entities = await pending();

            Assert.Contains(entities.CreatedWorkspaces, w => w.Id == workspace.Id);
            Assert.Contains(entities.Projects.Created, p => p.Id == project.Id);
            Assert.Equal(2, entities.CreatedTags.Count(t => tags.Any(tag => tag.Id == t.Id)));
            Assert.Contains(entities.TimeEntries.Created, te => te.Id == timeEntry.Id);

            var serverIds = new Ids(workspace.Id * 1000 + 1, project.Id * 1000 + 2, tags[0].Id * 1000 + 3, tags[1].Id * 1000 + 4, timeEntry.Id * 1000 + 5);
            await database.Sync.ProcessPushResult(pushResponse(workspace, project, tags, timeEntry, serverIds)).Execute();

            var syncedWorkspace = await database.Entities.GetById<Workspace>(serverIds.Workspace, EntityIdType.Server).Execute();
            var syncedProject = await database.Entities.GetById<Project>(serverIds.Project, EntityIdType.Server).Execute();
            var syncedEntry = (await database.TimeEntries.GetAllVisible(false).Execute()).Single(te => te.Id == timeEntry.Id);
            Assert.Equal((workspace.Id, SyncStatus.InSync), (syncedWorkspace.Id, syncedWorkspace.SyncStatus));
            Assert.Equal((project.Id, SyncStatus.InSync), (syncedProject.Id, syncedProject.SyncStatus));
            Assert.Equal((serverIds.TimeEntry, SyncStatus.InSync), (syncedEntry.ServerId, syncedEntry.SyncStatus));
            Assert.Equal(project.Id, syncedEntry.ProjectId);
            Assert.Equal(new long?[] { serverIds.Tag1, serverIds.Tag2 }, syncedEntry.Tags.Select(t => t.ServerId).Order());

            var nextPush = await pending();
            Assert.DoesNotContain(nextPush.CreatedWorkspaces, w => w.Id == workspace.Id);
            Assert.DoesNotContain(nextPush.TimeEntries.Created.Concat(nextPush.TimeEntries.Updated), te => te.Id == timeEntry.Id);
        }

        [Fact]
        public async Task CleanUpKeepsOneOfTwoSameNamedTagsThatNeverSynced()
        {
            await database.Workspaces.CreateDefault().Execute();
            var workspace = await database.Workspaces.GetDefault().Execute();
            await database.Tags.Create("Dock", workspace.Id).Execute();
            await database.Tags.Create("Dock", workspace.Id).Execute();

            await database.Sync.CleanUp().Execute();

            Assert.Single(await database.Tags.Get().Execute(), tag => tag.Name == "Dock" && tag.WorkspaceId == workspace.Id);
        }

        [Fact]
        public async Task RowsDeletedBeforeTheSyncCountNeitherAsFavouritesNorAsTheRunningEntry()
        {
            await database.Workspaces.CreateDefault().Execute();
            var workspace = await database.Workspaces.GetDefault().Execute();
            async Task<Favorite> pin(string description)
                => (await database.Favorites.Create(new CreateFavoriteDto(description, false, false, workspace.Id, null, null, null, FavoriteCreationOrigin.AddFavoriteView)).Execute())
                    .Select(created => created, failure => throw new InvalidOperationException(failure.ToString()));
            var favorites = new List<Favorite>();
            for (var i = 0; i < 10; i++)
                favorites.Add(await pin($"Routine {i}"));

            // A removed favourite takes no place among the ten and can be pinned again.
            await database.Entities.DeleteByIds<Favorite>(new[] { favorites[0].Id }, EntityIdType.Local).Execute();
            Assert.Equal("Routine 0", (await pin("Routine 0")).Description);

            var deleted = await database.TimeEntries.Create(CreateTimeEntryDto.From(workspace.Id, "Started by mistake", now), null).Execute();
            await database.Entities.DeleteByIds<TimeEntry>(new[] { deleted.Id }, EntityIdType.Local).Execute();
            Assert.Null(await database.TimeEntries.StopRunningTimeEntry().Execute());
        }

        // What the push reads and marks as syncing.
        private async Task<PushRequestEntities> pending()
        {
            PushRequestEntities entities = null;
            await database.Sync.MarkEntitiesAsSyncing(read =>
            {
                entities = read;
                return new Weldeza.Networking.Sync.Push.PushRequestBuilder("WeldezaTests/1.0").Build();
            }).Execute();
            return entities;
        }

        private async Task<(Workspace, Project, Tag[], TimeEntry)> createWorkspaceWithTrackedTime(string name)
        {
            await database.Workspaces.CreateDefault().Execute();
            var workspace = await database.Workspaces.GetDefault().Execute();
            var project = (await database.Projects.Create(new CreateProjectDto { Name = name, Color = "#0B83D9", WorkspaceId = workspace.Id }).Execute())
                .Select(created => created, failure => throw new InvalidOperationException(failure.ToString()));
            var tags = new[]
            {
                await database.Tags.Create($"{name} design", workspace.Id).Execute(),
                await database.Tags.Create($"{name} review", workspace.Id).Execute()
            };
            var timeEntry = await database.TimeEntries.Create(CreateTimeEntryDto.From(
                workspace.Id, $"Drawing the {name.ToLower()}", now.AddHours(-2), projectId: project.Id,
                tagsIds: tags.Select(t => t.Id), duration: TimeSpan.FromMinutes(90)), null).Execute();
            return (workspace, project, tags, timeEntry);
        }

        private static string[] appliedMigrations()
        {
            using var context = WeldezaDatabase.Create(null);
            return Microsoft.EntityFrameworkCore.RelationalDatabaseFacadeExtensions.GetAppliedMigrations(context.Database).ToArray();
        }

        private ISyncPushResponse pushResponse(Workspace workspace, Project project, Tag[] tags, TimeEntry timeEntry, Ids ids)
        {
            static ImmutableList<IEntityActionResult<T>> created<T>(params (long LocalId, T Payload)[] results)
                => results.Select(r => (IEntityActionResult<T>)new CreateActionResult<T>(r.LocalId, new SuccessPayloadResult<T>(r.Payload))).ToImmutableList();

            return new PushResponse
            {
                Workspaces = created<INetworkingWorkspace>((workspace.Id, new ServerWorkspace(ids.Workspace, now, workspace.Name))),
                Projects = created<INetworkingProject>((project.Id, new ServerProject(ids.Project, now, project.Name, ids.Workspace, project.Color))),
                Tags = created<INetworkingTag>(
                    (tags[0].Id, new ServerTag(ids.Tag1, now, tags[0].Name, ids.Workspace)),
                    (tags[1].Id, new ServerTag(ids.Tag2, now, tags[1].Name, ids.Workspace))),
                TimeEntries = created<INetworkingTimeEntry>((timeEntry.Id, new ServerTimeEntry(
                    ids.TimeEntry, now, ids.Workspace, ids.Project, timeEntry.Start, timeEntry.Duration, timeEntry.Description,
                    new[] { ids.Tag1, ids.Tag2 }, installation.UserServerId)))
            };
        }

        private record Ids(long Workspace, long Project, long Tag1, long Tag2, long TimeEntry);

        /// <summary>
        /// One database file per test run, under the folder the program derives from the app
        /// directory, with the signed-in user that creating entries needs.
        /// </summary>
        public sealed class Installation : IDisposable
        {
            public string Directory { get; } = Path.Combine(Path.GetTempPath(), "weldeza-storage-" + Guid.NewGuid().ToString("N"));
            public long UserServerId { get; } = 4242;
            public IDatabaseQueryFactory Database { get; }

            public Installation()
            {
                System.IO.Directory.CreateDirectory(Directory);
                WeldezaDatabase.InitializeAndMigrateIfNeeded(Directory);
                Database = CreateQueryFactory();

                var user = Database.User.Get().Execute().Result;
                if (user == null)
                    Database.User.Create(new CreateUserDto(UserServerId, now, "Ada Builder", Email.From("ada@example.com"), "token",
                        DayOfWeek.Monday, null, "UTC", null)).Execute().Wait();
                else
                    UserServerId = user.ServerId!.Value;
            }

            public IDatabaseQueryFactory CreateQueryFactory()
                => WeldezaDatabase.CreateQueryFactory(
                    () => WeldezaDatabase.Create(null), new DataChanges(), TaskPoolScheduler.Default, () => now, null, new Log());

            public void Dispose()
            {
                var databaseFolder = Path.GetDirectoryName(WeldezaDatabase.DatabasePath);
                if (Path.GetFileName(databaseFolder) == Directory.ToSha256())
                    System.IO.Directory.Delete(databaseFolder, true);
                System.IO.Directory.Delete(Directory, true);
            }
        }

        // Stand-ins for the Core logger and change notification service, which this layer only
        // passes along.
        private sealed class Log : ILog
        {
            public void Info(string message, LogDestinations? destinations = null) { }
            public void Warning(string message, LogDestinations? destinations = null) { }
            public void Error(Either<string, Exception> data, LogDestinations? destinations = null) { }
            public void Crash(Exception exception, LogDestinations? destinations = null) { }
            public void Dispose() { }
        }

        private sealed class DataChanges : IDataChangeNotificationService
        {
            private readonly Subject<Unit> changes = new();
            public IObservable<Unit> Workspaces => changes;
            public IObservable<Unit> TimeEntries => changes;
            public IObservable<Unit> Projects => changes;
            public IObservable<Unit> Tasks => changes;
            public IObservable<Unit> Clients => changes;
            public IObservable<Unit> Tags => changes;
            public IObservable<User> User => Observable.Never<User>();
            public IObservable<Preferences> Preferences => Observable.Never<Preferences>();
            public IObservable<Unit> Favorites => changes;
            public IObservable<Unit> ExternalCalendarIntegrations => changes;
            public IObservable<Unit> CalendarTimeEntrySuggestionResponses => changes;
            public IObservable<Unit> SharedTimeEntryInvitations => changes;
            public IObservable<Unit> Goals => changes;
            public void ReportWorkspaceChanges() => changes.OnNext(Unit.Default);
            public void ReportTimeEntriesChanges() => changes.OnNext(Unit.Default);
            public void ReportProjectsChanges() => changes.OnNext(Unit.Default);
            public void ReportTasksChanges() => changes.OnNext(Unit.Default);
            public void ReportClientsChanges() => changes.OnNext(Unit.Default);
            public void ReportTagsChanges() => changes.OnNext(Unit.Default);
            public void ReportUserChanges(User user) { }
            public void ReportPreferencesChanges(Preferences preferences) { }
            public void ReportFavoritesChanges() => changes.OnNext(Unit.Default);
            public void ReportExternalCalendarIntegrationsChanges() => changes.OnNext(Unit.Default);
            public void ReportCalendarTimeEntrySuggestionResponsesChanges() => changes.OnNext(Unit.Default);
            public void ReportSharedTimeEntryInvitationsChanges() => changes.OnNext(Unit.Default);
            public void ReportGoalsChanges() => changes.OnNext(Unit.Default);
        }

        // The server's answer to a push, as the sync API hands it to storage.
        private sealed class PushResponse : ISyncPushResponse
        {
            public ImmutableList<IEntityActionResult<INetworkingClient>> Clients { get; init; } = [];
            public ImmutableList<IEntityActionResult<INetworkingProject>> Projects { get; init; } = [];
            public ImmutableList<IEntityActionResult<INetworkingTag>> Tags { get; init; } = [];
            public ImmutableList<IEntityActionResult<INetworkingTask>> Tasks { get; init; } = [];
            public ImmutableList<IEntityActionResult<INetworkingFavorite>> Favorites { get; init; } = [];
            public ImmutableList<IEntityActionResult<INetworkingTimeEntry>> TimeEntries { get; init; } = [];
            public ImmutableList<IEntityActionResult<INetworkingWorkspace>> Workspaces { get; init; } = [];
            public ImmutableList<IEntityActionResult<INetworkingSharedTimeEntryInvitation>> TimeEntryInvitations { get; init; } = [];
            public ImmutableList<IEntityActionResult<INetworkingGoal>> Goals { get; init; } = [];
            public ImmutableList<IEntityActionResult<INetworkingProjectPin>> ProjectPins { get; init; } = [];
            public IActionResult<INetworkingUser> User => null;
            public IActionResult<INetworkingPreferences> Preferences => null;
        }

        private sealed record ServerWorkspace(long Id, DateTimeOffset At, string Name) : INetworkingWorkspace
        {
            public DateTimeOffset? ServerDeletedAt => null;
            public long OrganizationId => 0;
            public bool? ProjectsBillableByDefault => null;
            public bool? ProjectsEnforceBillable => null;
            public string LogoUrl => null;
            public TimeEntryConstraints TimeEntryConstraints => null;
            public bool? HideStartEndTimes => null;
            public WorkspacePermission[] Permissions { get; set; } = [];
        }

        private sealed record ServerProject(long Id, DateTimeOffset At, string Name, long WorkspaceId, string Color) : INetworkingProject
        {
            public DateTimeOffset? ServerDeletedAt => null;
            public long? ClientId => null;
            public bool IsPrivate => false;
            public bool Active => true;
            public bool Pinned => false;
            public bool? Billable => null;
            public bool? Template => null;
            public bool? AutoEstimates => null;
            public long? EstimatedHours => null;
            public double? Rate => null;
            public string Currency => null;
            public int? ActualHours => null;
            public ProjectPermission[] Permissions { get; set; } = [];
        }

        private sealed record ServerTag(long Id, DateTimeOffset At, string Name, long WorkspaceId) : INetworkingTag
        {
            public DateTimeOffset? ServerDeletedAt => null;
        }

        private sealed record ServerTimeEntry(
            long Id, DateTimeOffset At, long WorkspaceId, long? ProjectId, DateTimeOffset Start, long? Duration,
            string Description, long[] TagIds, long UserId) : INetworkingTimeEntry
        {
            public DateTimeOffset? ServerDeletedAt => null;
            public long? TaskId => null;
            public bool Billable => false;
            IEnumerable<long> INetworkingTimeEntry.TagIds => TagIds;
            public INetworkingSharedTimeEntryInvitee[] SharedWith => [];
            public IEnumerable<long> SharedWithUserIds => [];
            public EventMetadata EventMetadata => null;
        }
    }
}
