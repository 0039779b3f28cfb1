using System;
using System.Linq;
using Weldeza.Core.Analytics;
using Weldeza.Networking.Network;
using Weldeza.Shared;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Analytics;
using Weldeza.Shared.Models.DTO;
using Xunit;
using Task = System.Threading.Tasks.Task;
using TestContainer = Weldeza.Tests.DesktopUiTests.TestContainer;

namespace Weldeza.Tests
{
    /// <summary>
    /// The rules jobs 1-27 rest on: sync merges and push results, duration parsing, calendar
    /// placement.
    /// </summary>
    public sealed class JobRuleTests1to27
    {
        private static UpdateTimeEntryDto edited(TimeEntry entry, string description, long duration)
            => new UpdateTimeEntryDto(entry.Id, description, entry.Start, duration, entry.WorkspaceId, entry.ProjectId, entry.TaskId,
                entry.IsBillable, entry.TagsIds.ToArray(), entry.SharedWithServerUserIds.ToArray());

        [Fact]
        public async Task AnEditMadeWhileThePushIsPreparedIsPushedAfterItAndNotLost()
        {
            using var app = await TestContainer.SignedIn();
            var workspaceId = (await app.InteractorFactory.Workspaces.GetDefault().Execute()).Id;
            var entry = await app.InteractorFactory.TimeEntries.Create(
                CreateTimeEntryDto.From(workspaceId, "Plan", DateTimeOffset.Now.AddHours(-2), duration: TimeSpan.FromMinutes(30)),
                TimeEntryStartOrigin.TimerPlayButton).Execute();
            await app.Synced();
            var api = app.ApiFactory.CreateApiWith(Credentials.WithAccessToken(app.UserAccessManager.GetSavedAccessToken), app.Log, app.TimeService);
            TimeEntry update(TimeEntry from, string description, long duration) => app.InteractorFactory.TimeEntries
                .Update(edited(from, description, duration), TimeEntryChangeOrigin.SingleTimeEntryEditor, TimeEntryChangeElement.Description,
                    TimeEntryMode.Stopped, forceSync: false).Execute().Result;

            // The push is prepared with the new description; the duration changes before it is sent.
            var renamed = update(entry, "Plan the week", 30 * 60);
            var request = await app.InteractorFactory.Sync.PreparePushRequest().Execute();
            update(renamed, "Plan the week", 45 * 60);
            await app.DatabaseQueryFactory.Sync.MarkEntitiesAsSyncing(request).Execute();
            await app.DatabaseQueryFactory.Sync.ProcessPushResult(await api.SyncApi.Push(Guid.NewGuid(), request)).Execute();

            var afterPush = await app.DatabaseQueryFactory.Entities.GetById<TimeEntry>(entry.Id).Execute();
            Assert.Equal((SyncStatus.SyncNeeded, 45L * 60), (afterPush.SyncStatus, afterPush.Duration));

            await app.Synced();
            var onServer = Assert.Single((await api.SyncApi.Pull()).TimeEntries);
            Assert.Equal(("Plan the week", 45L * 60), (onServer.Description, onServer.Duration));
            Assert.Equal(SyncStatus.InSync, (await app.DatabaseQueryFactory.Entities.GetById<TimeEntry>(entry.Id).Execute()).SyncStatus);
        }
    }
}
