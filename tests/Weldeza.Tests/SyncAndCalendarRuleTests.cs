using System;
using System.Collections.Immutable;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using Weldeza.Core.Desktop.UI.ViewModels;
using Weldeza.Core.Analytics;
using Weldeza.Core.Conversions;
using Weldeza.Networking.Network;
using Weldeza.Networking.Sync.Push;
using Weldeza.Shared;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Analytics;
using Weldeza.Shared.Models.DTO;
using Weldeza.Shared.Models.Goals;
using Weldeza.Shared.Models.Networking;
using Weldeza.Shared.Models.Sync;
using Xunit;
using TestContainer = Weldeza.Tests.DesktopUiTests.TestContainer;

namespace Weldeza.Tests
{
    /// <summary>
    /// The rules the account, entry and calendar jobs rest on: sync merges and push results,
    /// duration parsing, calendar placement.
    /// </summary>
    public sealed class SyncAndCalendarRuleTests
    {
        /// <summary>
        /// Copies every field of the entry except description and duration, so an update built here
        /// changes only those two.
        /// </summary>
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
            // A separate API with the saved token lets the test push by hand. Edits can then fall
            // between preparing a push and processing its result, which the app's own sync would
            // not allow.
            var api = app.ApiFactory.CreateApiWith(Credentials.WithAccessToken(app.UserAccessManager.GetSavedAccessToken), app.Log, app.TimeService);
            // The update is stored with forceSync off, so it starts no sync of its own that could
            // race the hand-made push.
            TimeEntry update(TimeEntry from, string description, long duration) => app.InteractorFactory.TimeEntries
                .Update(edited(from, description, duration), TimeEntryChangeOrigin.SingleTimeEntryEditor, TimeEntryChangeElement.Description,
                    TimeEntryMode.Stopped, forceSync: false).Execute().Result;

            // The push is prepared with the new description; the duration changes before it is sent.
            var renamed = update(entry, "Plan the week", 30 * 60);
            // The request holds the new description and the old 30 minutes.
            var request = await app.InteractorFactory.Sync.PreparePushRequest().Execute();
            // This edit lands after the request was read, so the server will receive 30 minutes
            // while the local copy holds 45.
            update(renamed, "Plan the week", 45 * 60);
            // Processing the result must see the local change made since the request. Marking the
            // entry in sync here would lose the 45 minutes.
            await app.DatabaseQueryFactory.Sync.ProcessPushResult(await api.SyncApi.Push(Guid.NewGuid(), request)).Execute();

            var afterPush = await app.DatabaseQueryFactory.Entities.GetById<TimeEntry>(entry.Id).Execute();
            // The entry stays pending with the later duration instead of taking the pushed 30
            // minutes.
            Assert.Equal((SyncStatus.SyncNeeded, 45L * 60), (afterPush.SyncStatus, afterPush.Duration));

            // The next sync carries the 45 minutes, and only then does the entry count as in sync.
            await app.Synced();
            var onServer = Assert.Single((await api.SyncApi.Pull()).TimeEntries);
            Assert.Equal(("Plan the week", 45L * 60), (onServer.Description, onServer.Duration));
            Assert.Equal(SyncStatus.InSync, (await app.DatabaseQueryFactory.Entities.GetById<TimeEntry>(entry.Id).Execute()).SyncStatus);
        }

        [Fact]
        public async Task AGoalRenamedAgainWhileThePushOfItsFirstNameIsUnderWayKeepsTheLastName()
        {
            using var app = await TestContainer.SignedIn();
            var workspaceId = (await app.InteractorFactory.Workspaces.GetDefault().Execute()).Id;
            var goal = await app.InteractorFactory.Goals.Create(new CreateGoalDto("Read", GoalIcon.Radar, TimeSpan.FromHours(1),
                GoalComparison.MoreThan, GoalRecurrence.Daily, null, null, [], [], [], workspaceId)).Execute();
            await app.Synced();
            // Only the name changes; every other property is taken from the goal as created.
            UpdateGoalDto renamed(string name) => new UpdateGoalDto(goal.Id, name, goal.Icon, goal.Target, goal.Comparison, goal.EndDate);

            // The first rename is stored without a sync of its own, so the push that reads it is the
            // one Synced asks for; the second rename is made while that push is under way (once its
            // id is stored, where the push once had yet to mark what it had read as syncing).
            await app.DatabaseQueryFactory.Goals.Update(renamed("Read books")).Execute();
            // The filter skips null and empty identifiers, and Take(1) makes the first stored id
            // the only trigger. Wait() holds the callback until the second rename is stored.
            using var underWay = app.AppDataSource.Observe(AppDataKey.PushRequestIdentifier).Where(id => id?.HasValue == true).Take(1)
                .Subscribe(_ => app.InteractorFactory.Goals.Update(renamed("Read more")).Execute().Wait());
            await app.Synced();

            // The server ends with the second name, so the first push's result did not overwrite
            // it.
            Assert.Equal("Read more", Assert.Single((await app.OnServer()).Goals).Name);
            // The local copy ends in sync only after the second rename was pushed as well, not
            // when the first push's result came back.
            Assert.Equal(SyncStatus.InSync, Assert.Single(await app.DatabaseQueryFactory.Goals.Get().Execute()).SyncStatus);
        }

        [Fact]
        public async Task APreferencePushIsStoredAsSucceededAndReachesTheServer()
        {
            using var app = await TestContainer.SignedIn();
            var api = app.ApiFactory.CreateApiWith(Credentials.WithAccessToken(app.UserAccessManager.GetSavedAccessToken), app.Log, app.TimeService);
            // Written straight to the database, so the hand-made push below is the one that
            // carries the preference.
            await app.DatabaseQueryFactory.Preferences.Update(new EditPreferencesDto { UseMiniTimer = true }).Execute();
            var response = await api.SyncApi.Push(Guid.NewGuid(), await app.InteractorFactory.Sync.PreparePushRequest().Execute());
            await app.DatabaseQueryFactory.Sync.ProcessPushResult(response).Execute();

            // The preferences part of the response must be a success payload. The next two checks
            // confirm both the local copy and the server took it.
            Assert.IsType<SuccessPayloadResult<INetworkingPreferences>>(response.Preferences);
            var stored = await app.DatabaseQueryFactory.Preferences.Get().Execute();
            Assert.Equal((SyncStatus.InSync, true), (stored.SyncStatus, stored.UseMiniTimer));
            Assert.True((await app.OnServer()).Preferences.UseMiniTimer);
        }

        [Fact]
        public async Task EditsFromTwoInstallationsMergeByPropertyAndTheServerWinsTheSameOne()
        {
            using var here = await TestContainer.SignedIn();
            var workspaceId = (await here.InteractorFactory.Workspaces.GetDefault().Execute()).Id;
            var entry = await here.InteractorFactory.TimeEntries.Create(
                CreateTimeEntryDto.From(workspaceId, "Draft", DateTimeOffset.Now.AddHours(-2), duration: TimeSpan.FromMinutes(30)),
                TimeEntryStartOrigin.TimerPlayButton).Execute();
            await here.Synced();
            // A second installation of the same account, signed in with the credentials the first
            // one saved.
            using var there = TestContainer.Restarted(here);
            await there.UserAccessManager.LoginWithSavedCredentials();
            // Each edit starts from the copy that installation last stored, as a user editing
            // there would.
            async System.Threading.Tasks.Task edit(TestContainer app, Func<TimeEntry, UpdateTimeEntryDto> change)
            {
                var current = await app.DatabaseQueryFactory.Entities.GetById<TimeEntry>(entry.Id).Execute();
                await app.InteractorFactory.TimeEntries.Update(change(current), TimeEntryChangeOrigin.SingleTimeEntryEditor,
                    TimeEntryChangeElement.Description, TimeEntryMode.Stopped, forceSync: false).Execute();
            }
            async System.Threading.Tasks.Task<(string, long?)> seenBy(TestContainer app)
            {
                var seen = await app.DatabaseQueryFactory.Entities.GetById<TimeEntry>(entry.Id).Execute();
                return (seen.Description, seen.Duration);
            }

            // Different properties: both edits stay.
            await edit(here, te => edited(te, te.Description, 45 * 60));
            // Here the duration changes and there the description, so the two edits touch
            // different properties.
            await edit(there, te => edited(te, "Draft, reviewed", te.Duration.Value));
            // Order matters: there pushes the description first. Here then pushes the duration and
            // pulls the description. The last sync lets there pull the duration; without it, there
            // would still show 30 minutes.
            await there.Synced();
            await here.Synced();
            await there.Synced();
            Assert.Equal(("Draft, reviewed", 45L * 60), await seenBy(here));
            Assert.Equal(("Draft, reviewed", 45L * 60), await seenBy(there));

            // The same property: the edit the server took first stays.
            await edit(here, te => edited(te, "Draft, final", te.Duration.Value));
            await edit(there, te => edited(te, "Draft, approved", te.Duration.Value));
            // There syncs first, so its description is the one the server takes; here's later push
            // of the same property is replaced on its sync.
            await there.Synced();
            await here.Synced();
            Assert.Equal(("Draft, approved", 45L * 60), await seenBy(here));
        }

        [Fact]
        public async Task AnUpdateTheServerRefusesFailsAloneWithTheServersMessage()
        {
            using var app = await TestContainer.SignedIn();
            var workspaceId = (await app.InteractorFactory.Workspaces.GetDefault().Execute()).Id;
            // Blocks on Result so both entries exist before the first sync.
            TimeEntry created(string description) => app.InteractorFactory.TimeEntries.Create(
                CreateTimeEntryDto.From(workspaceId, description, DateTimeOffset.Now.AddHours(-2), duration: TimeSpan.FromMinutes(30)),
                TimeEntryStartOrigin.TimerPlayButton).Execute().Result;
            var (report, notes) = (created("Report"), created("Notes"));
            await app.Synced();
            var api = app.ApiFactory.CreateApiWith(Credentials.WithAccessToken(app.UserAccessManager.GetSavedAccessToken), app.Log, app.TimeService);

            // Another installation deletes the report before this one's edits reach the server.
            var elsewhere = new PushRequestBuilder("elsewhere");
            // The report's local copy carries the server id the deletion needs.
            elsewhere.DeleteTimeEntries(ImmutableList.Create(await app.DatabaseQueryFactory.Entities.GetById<TimeEntry>(report.Id).Execute()));
            // Pushed by hand, so this installation has not pulled the deletion when it edits.
            await api.SyncApi.Push(Guid.NewGuid(), elsewhere.Build());
            // Both edits go into one push, so the refused one must not take the other down with
            // it.
            foreach (var entry in new[] { report, notes })
                await app.InteractorFactory.TimeEntries.Update(edited(entry, entry.Description + " (final)", 45 * 60), TimeEntryChangeOrigin.SingleTimeEntryEditor,
                    TimeEntryChangeElement.Description, TimeEntryMode.Stopped, forceSync: false).Execute();
            var request = await app.InteractorFactory.Sync.PreparePushRequest().Execute();
            await app.DatabaseQueryFactory.Sync.ProcessPushResult(await api.SyncApi.Push(Guid.NewGuid(), request)).Execute();

            var refused = await app.DatabaseQueryFactory.Entities.GetById<TimeEntry>(report.Id).Execute();
            // The refused entry keeps its local edit and is marked failed rather than dropped.
            Assert.Equal((SyncStatus.SyncFailed, "Report (final)"), (refused.SyncStatus, refused.Description));
            // The stored message is the server's, naming the entry by its server id.
            Assert.Contains($"{refused.ServerId}", refused.LastSyncErrorMessage);
            var taken = await app.DatabaseQueryFactory.Entities.GetById<TimeEntry>(notes.Id).Execute();
            // The other update in the same push is taken normally.
            Assert.Equal((SyncStatus.InSync, "Notes (final)"), (taken.SyncStatus, taken.Description));
        }

        [Fact]
        public async Task CalendarBlocksShareColumnsOnlyWhileTheyOverlapAndGapsSkipNestedEntries()
        {
            using var app = await TestContainer.SignedIn();
            var day = DateTime.Today.AddDays(-1);
            var workspaceId = (await app.InteractorFactory.Workspaces.GetDefault().Execute()).Id;
            // A call and a half-minute ping inside the morning; a sync ending within the minute the
            // writing starts; the afternoon after a free hour.
            foreach (var (description, start, end) in new[] { ("Morning", "8:00", "12:00"), ("Call", "9:00", "9:30"), ("Ping", "10:00:10", "10:00:40"),
                ("Sync", "13:00", "14:00:40"), ("Write", "14:00:10", "15:00"), ("Late", "16:00", "17:00") })
            {
                // Times are local clock times on that day. The duration is local end minus local
                // start, e.g. Sync runs 13:00 to 14:00:40, which is 60 min 40 s.
                var from = new DateTimeOffset(day + TimeSpan.Parse(start));
                await app.InteractorFactory.TimeEntries.Create(CreateTimeEntryDto.From(workspaceId, description, from,
                    duration: day + TimeSpan.Parse(end) - from.LocalDateTime), TimeEntryStartOrigin.ManualModeAddButton).Execute();
            }

            var calendar = app.OnMain(() => app.RootViewModel.Load<CalendarViewModel>());
            using var activation = app.OnMain(() => calendar.Activator.Activate());
            app.OnMain(() => calendar.SelectedDate.Accept(day));
            // The first hour height converts vertical offsets to hours below.
            var hour = await app.Seen(calendar.HourHeight, _ => true);

            // The list may first show a layout of fewer entries, replaced block by block.
            var expected = new[] { ("Morning", 0, true), ("Call", 1, true), ("Ping", 1, true), ("Sync", 0, false), ("Write", 0, false), ("Late", 0, false) };
            // The wait lasts until the whole layout matches. Ordering by offset removes any
            // dependence on list order. Call and Ping do not overlap each other, so they share
            // column 1 beside Morning. Sync and Write overlap by only 30 s and stay apart in
            // column 0. Ping, though only 30 s long, counts as overlapping.
            await app.Seen(app.Shown(calendar.TimeEntries),
                list => list.OrderBy(b => b.VerticalOffset).Select(b => (b.Description, b.ColumnIndex, b.IsOverlapping)).SequenceEqual(expected));
            var gaps = await app.Seen(app.Shown(calendar.Gaps), list => list.Count > 0);
            // Exactly two gaps, after Morning (12:00 to 13:00) and after Write (15:00 to 16:00).
            // The gap after Call lies inside Morning and is skipped. Offsets sit one unit below
            // their hour: with a height of 60, 12:00 is 721.
            Assert.Equal(new[] { 12.0, 15.0 }, gaps.Select(gap => Math.Round((gap.VerticalOffset - 1) / hour, 2)).OrderBy(at => at));
        }

        /// <summary>
        /// Accepted: hours:minutes, hours over 24, days before a dot, a bare number as minutes, a
        /// comma as a decimal point (1,5 minutes is 90 s), and unit words with or without spaces.
        /// Refused: minutes or seconds over 59, negatives, text without numbers, empty input and
        /// values too large to fit.
        /// </summary>
        [Theory]
        [InlineData("1:15", 75 * 60)]
        [InlineData("0:45:30", 45 * 60 + 30)]
        [InlineData("27:05:00", 27 * 3600 + 5 * 60)]
        [InlineData("1.02:00:00", 26 * 3600)]
        [InlineData("45", 45 * 60)]
        [InlineData("1,5", 90)]
        [InlineData(" 1h 30m ", 90 * 60)]
        [InlineData("2 hours 5 minutes", 125 * 60)]
        [InlineData("1.5h", 90 * 60)]
        [InlineData("90s", 90)]
        [InlineData("10 min 30 sec", 10 * 60 + 30)]
        [InlineData("1:75", null)]
        [InlineData("0:30:61", null)]
        [InlineData("-5", null)]
        [InlineData("half an hour", null)]
        [InlineData("h", null)]
        [InlineData("", null)]
        [InlineData("99999999999999999999", null)]
        [InlineData("9999999999999:00", null)]
        [InlineData("99999999999999h", null)]
        public void TypedDurationsAreReadOrRefused(string typed, int? seconds)
            => Assert.Equal(seconds, (int?)typed.TryConvertToTimeSpan()?.TotalSeconds);
    }
}
