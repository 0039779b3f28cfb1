using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Linq;
using Microsoft.Reactive.Testing;
using Weldeza.Core;
using Weldeza.Core.Services;
using Weldeza.Networking.NewsApi;
using Weldeza.Core.Desktop.UI.TimeEntryGrouping;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Models.Analytics;
using Weldeza.Shared.Models.DTO;
using Weldeza.Core.Services.DataManagement;
using Weldeza.Core.Services.TimelineActivity;
using Weldeza.Shared;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Settings;
using Weldeza.Shared.Models.TimelineActivity;
using Xunit;

namespace Weldeza.Tests
{
    /// <summary>
    /// The rules the desktop features rest on where a fault shows to the user: how the timeline groups app
    /// usage, how the summary totals add up, what the CSV files hold and how news is filtered.
    /// </summary>
    public sealed class TimelineTotalsExportAndNewsRuleTests
    {
        private static readonly DateTimeOffset day = new DateTimeOffset(2026, 3, 2, 0, 0, 0, TimeZoneInfo.Local.GetUtcOffset(new DateTime(2026, 3, 2)));

        private static TimelineEvent used(string app, int fromMinute, int toMinute)
            => new TimelineEvent(day.AddMinutes(fromMinute), day.AddMinutes(toMinute), app, app, false);

        private static TimeEntry tracked(int fromMinute, int toMinute)
            => new TimeEntry(1, 1, day, "Design", day.AddMinutes(fromMinute), (toMinute - fromMinute) * 60, false,
                1, null, null, null, null, null, 0, ImmutableList<long>.Empty, ImmutableList<Tag>.Empty,
                Array.Empty<UserAccount>(), false, false, null, SyncStatus.InSync, null);

        [Fact]
        public async Task TimelineGroupsUsageIntoTrackedEntriesAndClustersTheGapsBetweenThem()
        {
            var grouping = new TimelineGroupingService();
            var events = new List<TimelineEvent>
            {
                used("editor.exe", 550, 560),
                used("browser.exe", 590, 610),
                used("editor.exe", 610, 620),
                used("mail.exe", 960, 965),
                used("player.exe", 1430, 1460),
            };

            var clusters = (await grouping.DynamicClustering(new List<TimeEntry> { tracked(540, 600) }, events, day, day.AddDays(1)))
                .OrderBy(cluster => cluster.Start)
                .Select(cluster => (cluster.Type, cluster.Start.TimeOfDay, cluster.End.TimeOfDay, cluster.Duration.TotalMinutes, cluster.TotalDuration.TotalMinutes))
                .ToList();

            // The tracked hour keeps the usage inside it (the browser only up to 10:00); what lies
            // after it and close together forms one block; distant usage stands alone; the night
            // is cut at midnight.
            Assert.Equal(new[]
            {
                (TimelineEventsDynamicClusterType.TimeEntry, TimeSpan.FromHours(9), TimeSpan.FromHours(10), 20.0, 60.0),
                (TimelineEventsDynamicClusterType.Timeline, TimeSpan.FromHours(10), TimeSpan.FromMinutes(620), 20.0, 20.0),
                (TimelineEventsDynamicClusterType.Timeline, TimeSpan.FromHours(16), TimeSpan.FromMinutes(965), 5.0, 5.0),
                (TimelineEventsDynamicClusterType.Timeline, TimeSpan.FromMinutes(1430), TimeSpan.Zero, 10.0, 10.0),
            }, clusters.Select(c => (c.Type, c.Item2, c.Item3, c.Item4, c.Item5)));

            // Fixed grouping slices usage into the interval it falls in.
            var fixedClusters = await grouping.FixedClustering(day, new List<TimelineEvent> { used("editor.exe", 610, 640) },
                ActivityTimelineGroupingInterval.FifteenMinutes);
            Assert.Equal(new[] { (600.0, 5.0), (615.0, 15.0), (630.0, 10.0) },
                fixedClusters.Where(c => c.Duration > TimeSpan.Zero).OrderBy(c => c.Start)
                    .Select(c => (c.Start.TimeOfDay.TotalMinutes, c.Duration.TotalMinutes)));
            // An idle stretch stays idle in each slice.
            Assert.All((await grouping.FixedClustering(day, new List<TimelineEvent> { used("editor.exe", 610, 640) with { Idle = true } },
                ActivityTimelineGroupingInterval.FifteenMinutes)).SelectMany(c => c.Events), e => Assert.True(e.Idle));
        }

        [Fact]
        public async Task SummaryTotalsCountEachEntryOnTheDayItStartsAndInTheWeekFromItsFirstDay()
        {
            using var app = await DesktopUiTests.TestContainer.SignedIn();
            var workspaceId = (await app.InteractorFactory.Workspaces.GetDefault().Execute()).Id;
            // Last week, as the clean-up after each sync drops entries older than eight weeks.
            var today = DateTime.Today;
            var monday = new DateTimeOffset(today.AddDays(-((int)today.DayOfWeek + 6) % 7 - 7));
            var wednesday = monday.AddDays(2);
            async Task track(DateTimeOffset start, int? minutes, bool billable = false)
                => await app.InteractorFactory.TimeEntries.Create(CreateTimeEntryDto.From(workspaceId, "Work", start, billable,
                    duration: minutes.HasValue ? TimeSpan.FromMinutes(minutes.Value) : null), TimeEntryStartOrigin.ManualModeAddButton).Execute();
            await track(wednesday.AddHours(-1), 120);
            await track(wednesday.AddMinutes(10), 10, billable: true);
            await track(monday.AddHours(-2), 60);
            await track(wednesday.AddMinutes(20), null);
            var clock = new TestScheduler();
            clock.AdvanceTo(wednesday.AddMinutes(30).UtcTicks);

            var summary = new SummaryTotalViewModel(app.InteractorFactory, new TimeService(clock), app.SchedulerProvider);
            using var activation = app.OnMain(() => summary.Activator.Activate());

            // Monday is the user's first day: Tuesday's entry that runs past midnight counts for
            // Tuesday, Sunday's belongs to the week before, the running one counts until now.
            string format(int minutes) => TimeSpan.FromMinutes(minutes).ToFormattedString(DurationFormat.Improved);
            var expected = (format(20), format(140), format(10), format(10));
            var deadline = DateTime.UtcNow.AddSeconds(20);
            (string, string, string, string) totals() => app.OnMain(() => (summary.TodayTotal, summary.WeekTotal, summary.TodayBillable, summary.WeekBillable));
            while (totals() != expected && DateTime.UtcNow < deadline)
                await Task.Delay(100);
            Assert.Equal(expected, totals());
        }
    
        [Fact]
        public async Task CsvExportWritesItsTwelveColumnsAndImportTakesOnlyWhatItCanRead()
        {
            using var app = await DesktopUiTests.TestContainer.SignedIn();
            var factory = app.InteractorFactory;
            var workspaceId = (await factory.Workspaces.GetDefault().Execute()).Id;
            var client = await factory.Clients.Create(new CreateClientDto("Acme", workspaceId, EntityCreationOrigin.Timer, EntityCreationAction.ButtonClick)).Execute();
            var project = (await factory.Projects.Create(new CreateProjectDto { Name = "Website", WorkspaceId = workspaceId, ClientId = client.Id, Color = "#06aaf5" }).Execute())
                .Select(p => p.Id, _ => 0L);
            var tags = new List<long>();
            foreach (var name in new[] { "deep", "say \"hi\"" })
                tags.Add((await factory.Tags.Create(new CreateTagDto(name, workspaceId, EntityCreationOrigin.Timer, EntityCreationAction.ButtonClick)).Execute()).Id);
            await factory.TimeEntries.Create(CreateTimeEntryDto.From(workspaceId, "Fix, then ship", day.AddHours(23), true, project, tagsIds: tags,
                duration: TimeSpan.FromMinutes(90)), TimeEntryStartOrigin.ManualModeAddButton).Execute();
            var directory = System.IO.Directory.CreateTempSubdirectory("weldeza-csv").FullName;
            var file = System.IO.Path.Combine(directory, "export.csv");

            Assert.True((await factory.DataManagement.Export(file, new ExportOptions(workspaceId, false, false, new DateRange(day, day.AddDays(2)), ExportImportFormat.Csv)).Execute()).IsSuccess);
            using (var csv = new CsvHelper.CsvReader(System.IO.File.OpenText(file), System.Globalization.CultureInfo.InvariantCulture))
            {
                csv.Read();
                csv.ReadHeader();
                Assert.Equal(new[] { "Email", "Client", "Project", "Task", "Description", "Billable", "Start date", "Start time", "End date", "End time", "Duration", "Tags" },
                    csv.HeaderRecord);
                Assert.True(csv.Read());
                // The entry runs past midnight: it ends on the next day.
                Assert.Equal(new[] { (await app.DatabaseQueryFactory.User.Get().Execute()).Email.ToString(), "Acme", "Website", "", "Fix, then ship", "Yes",
                    "2026-03-02", "23:00:00", "2026-03-03", "00:30:00", "01:30:00" }, Enumerable.Range(0, 11).Select(csv.GetField));
                Assert.Equal(new[] { "deep", "say \"hi\"" }, csv.GetField(11).Split(',').Order());
                Assert.False(csv.Read());
            }

            // A file with a header only has nothing to import; "y" and "yes" are billable, other
            // text is not; tags are split at commas and trimmed.
            System.IO.File.WriteAllText(file, "Description,Start date,Start time,Duration,Billable,Tags\n");
            Assert.Equal(ImportFailure.ZeroRecordsFound, (await factory.DataManagement.Import(file, workspaceId).Execute()).Error);
            System.IO.File.WriteAllLines(file, new[]
            {
                "Description,Start date,Start time,Duration,Billable,Tags",
                "One,2026-03-04,08:00:00,00:15:00,y,\"red, blue\"",
                "Two,2026-03-04,09:00:00,00:15:00,true,",
                "",
            });
            Assert.True((await factory.DataManagement.Import(file, workspaceId).Execute()).IsSuccess);
            var imported = (await app.DatabaseQueryFactory.TimeEntries.GetAllVisible().Execute()).Where(e => e.Start > day.AddDays(2)).OrderBy(e => e.Start).ToList();
            Assert.Equal(new[] { ("One", true, 900L), ("Two", false, 900L) }, imported.Select(e => (e.Description, e.IsBillable, e.Duration ?? 0)));
            Assert.Equal(new[] { "blue", "red" }, imported[0].Tags.Select(tag => tag.Name).Order());
            Assert.Empty(imported[1].Tags);
        }
    
        [Fact]
        public async Task NewsAreShownInTheirTimeSpanAndUnreadOnlyIfAlreadyOutAtTheLastCheck()
        {
            using var app = await DesktopUiTests.TestContainer.SignedIn();
            var clock = new TestScheduler();
            clock.AdvanceTo(new DateTimeOffset(2100, 6, 1, 0, 0, 0, TimeSpan.Zero).UtcTicks);
            var service = new NewsService(app.InteractorFactory, app.NewsApi, new TimeService(clock), app.AppDataSource, app.LocalSettings, app.PlatformInfo);
            var titles = service.AccessibleNews.Select(news => news.Select(item => item.Title).ToArray()).Replay(1);
            var unread = service.HasUnreadNews.Replay(1);
            using var connections = new System.Reactive.Disposables.CompositeDisposable(titles.Connect(), unread.Connect());
            clock.AdvanceBy(1);

            // In 2100 the goals news has ended and the upcoming one has started.
            Assert.Equal(new[] { "Calendar", "Upcoming" }, await titles.FirstAsync().Timeout(TimeSpan.FromSeconds(20)));
            // Only what was already out at the last check (never checked: 2022) counts as unread.
            Assert.True(await unread.FirstAsync().Timeout(TimeSpan.FromSeconds(20)));
            service.MarkAsSeen(new NewsItem((await app.NewsApi.FetchNews()).Single(news => news.Title == "Calendar").Id, "Calendar", ""));
            await unread.FirstAsync(isUnread => !isUnread).Timeout(TimeSpan.FromSeconds(20));

            service.ResetLastNewsCheckTimestamp();
            clock.AdvanceBy(TimeSpan.FromHours(6.1).Ticks);
            await unread.FirstAsync(isUnread => isUnread).Timeout(TimeSpan.FromSeconds(20));
        }
    }
}
