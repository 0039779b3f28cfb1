/*
 * Imports a JSON backup into one workspace: it reads the file, deserializes it with custom value
 * converters, rejects empty or unusable data, and checks that the workspace allows tasks when
 * entries name any. Time entries are written first. Local settings and preferences come next, and
 * autotracking rules last. The default project and task preferences are looked up by name in the
 * database after the entry import, and the autotracking flag handed to preferences records whether
 * the file carries rules.
 */
using System.Collections.Immutable;
using System.IO.Abstractions;
using System.Linq;
using System.Reactive;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading.Tasks;
using Weldeza.Core.Interactors;
using Weldeza.Core.Services.DataManagement.Serialization;
using Weldeza.Shared;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Models.DTO;
using Weldeza.Storage.Queries;
using Weldeza.Storage.Settings;
using PreferencesDto = Weldeza.Shared.Models.DTO.EditPreferencesDto;

namespace Weldeza.Core.Services.DataManagement;

public class JsonImportService : IImportService
{
    private readonly ILocalSettings localSettings;
    private readonly IDatabaseQueryFactory databaseQueryFactory;
    private readonly IWorkspacesInteractorFactory workspacesInteractorFactory;
    private readonly IPreferencesInteractorFactory preferencesInteractorFactory;
    private readonly IFileSystem fileSystem;
    private readonly IAutotrackingService autotrackingService;
    /// <summary>
    /// Built once in the constructor and reused for every import.
    /// </summary>
    private readonly JsonSerializerOptions serializerOptions;

    public JsonImportService(
        ILocalSettings localSettings,
        IDatabaseQueryFactory databaseQueryFactory,
        IWorkspacesInteractorFactory workspacesInteractorFactory,
        IPreferencesInteractorFactory preferencesInteractorFactory,
        IFileSystem fileSystem,
        IAutotrackingService autotrackingService
    )
    {
        this.localSettings = localSettings;
        this.databaseQueryFactory = databaseQueryFactory;
        this.workspacesInteractorFactory = workspacesInteractorFactory;
        this.preferencesInteractorFactory = preferencesInteractorFactory;
        this.fileSystem = fileSystem;
        this.autotrackingService = autotrackingService;

        // General defaults match property names case-sensitively and use no naming policy, so the
        // JSON keys must match the DTO property names exactly. The converters cover the date,
        // time, duration, period and weekday types.
        serializerOptions = new JsonSerializerOptions(JsonSerializerDefaults.General)
        {
            Converters =
            {
                new DateOnlyJsonConverter(),
                new TimeOnlyJsonConverter(),
                new DurationJsonConverter(),
                new TimeOfDayPeriodJsonConverter(),
                new WeekDaysCollectionJsonConverter()
            }
        };
    }

    /// <summary>
    /// Expected problems come back as an ImportFailure. A missing file or malformed JSON throws
    /// from ReadAllText or Deserialize instead, and that exception propagates to the caller.
    /// </summary>
    public async Task<Result<Unit, ImportFailure>> Import(string fileName, long workspaceLocalId)
    {
        var jsonString = fileSystem.File.ReadAllText(fileName);

        var importedData = JsonSerializer.Deserialize<ImportedDataDto>(jsonString, serializerOptions);

        // Deserialize returns null when the whole document is the JSON literal null.
        if (importedData == null)
            return ImportFailure.CorruptedData;

        // Entries that report no data are dropped, so a list made only of empty rows counts as no
        // entries.
        var importedTimeEntries = (importedData?.TimeEntries ?? ImmutableList<ImportedTimeEntryDto>.Empty)
            .Where(te => te.HasAnyData)
            .ToList();
        var importedLocalSettings = importedData?.LocalSettings;
        var importedAutotrackingRules = importedData?.AutotrackingRules;

        // A document such as {} has no entries, no settings and no rules, so it is reported as
        // corrupted instead of succeeding with nothing imported.
        if (importedTimeEntries.None()
                && importedLocalSettings == null
                && importedAutotrackingRules == null)
            return ImportFailure.CorruptedData;

        // The permission is always queried, but it only causes a failure when at least one
        // remaining entry has a non-blank task name.
        var areTasksAvailable = await workspacesInteractorFactory.IsFeaturePermissionAvailable(workspaceLocalId, Shared.Models.Feature.Tasks)
            .Execute();
        var containsTasks = importedTimeEntries.Any((entity) => !string.IsNullOrWhiteSpace(entity.TaskName));

        if (containsTasks && !areTasksAvailable)
            return ImportFailure.FreePlanTasksNotSupported;

        // This runs before settings and rules are imported, so if a later step throws, the
        // imported entries stay in the database.
        await databaseQueryFactory.Entities.Import(workspaceLocalId, importedTimeEntries).Execute();

        // The flag is passed to the preferences update as AutotrackingRulesUpdated, so it is
        // recorded only when the file also contains local settings.
        bool shouldImportAutotrackingRules = importedAutotrackingRules != null;

        if (importedLocalSettings != null)
        {
            importLocalSettings(importedLocalSettings);
            await importPreferences(importedLocalSettings, workspaceLocalId, shouldImportAutotrackingRules);
        }

        if (shouldImportAutotrackingRules)
            await importAutotrackingRules(importedAutotrackingRules);

        return Unit.Default;
    }

    /// <summary>
    /// Of the local settings, only the proxy is saved here; the rest are applied as preferences.
    /// </summary>
    private void importLocalSettings(LocalSettingsDto importedLocalSettings)
    {
        localSettings.Proxy.Save(importedLocalSettings.Proxy);
    }

    private async Task importPreferences(
        LocalSettingsDto importedLocalSettings,
        long workspaceLocalId,
        bool shouldImportAutotrackingRules)
    {
        // When a settings group is missing from the file, its Option is empty, and so is every
        // field selected from it below.
        var reminder = Option.FromNullable<Shared.Models.Reminders.ReminderSettings>(importedLocalSettings.Reminder);
        var idleDetection = Option.FromNullable<Shared.Models.Settings.IdleDetectionSettings>(importedLocalSettings.IdleDetection);
        var pomodoroSettings = Option.FromNullable<PomodoroSettings>(importedLocalSettings.Pomodoro);
        var activityTimelineSettings = Option.FromNullable<Shared.Models.Settings.ActivityTimelineSettings>(importedLocalSettings.ActivityTimeline);

        var updateDto = new PreferencesDto
        {
            Theme = importedLocalSettings.UiMode,
            KeepWindowOnTop = importedLocalSettings.KeepWindowOnTop,
            ModifyOnStartTimeChange = importedLocalSettings.ModifyOnStartTimeChange,
            TimeEntryStartStopInputMode = importedLocalSettings.TimeEntryStartStopInputMode,
            StopEntryOnShutdown = importedLocalSettings.StopEntryOnShutdown,
            ShowEventsInCalendar = importedLocalSettings.ShowEventsInCalendar,
            ReminderEnabled = reminder.Select(s => s.Enabled),
            ReminderDays = reminder.Select(s => s.Days),
            ReminderIntervalInMinutes = reminder.Select(s => s.Interval),
            ReminderPeriod = reminder.Select(s => s.Period),
            IdleDetectionEnabled = idleDetection.Select(s => s.Enabled),
            IdleDetectionIntervalInMinutes = idleDetection.Select(s => s.Interval),
            StopContinueKeyboardShortcut = importedLocalSettings.StopContinueGlobalHotKey,
            StopStartKeyboardShortcut = importedLocalSettings.StopStartGlobalHotKey,
            ShowHideWeldezaKeyboardShortcut = importedLocalSettings.ShowHideGlobalHotKey,
            CalendarZoomLevel = importedLocalSettings.CalendarZoomLevel,
            UseMiniTimer = importedLocalSettings.UseMiniTimer,
            PomodoroEnabled = pomodoroSettings.Select(s => s.IsEnabled),
            PomodoroFocusIntervalInMinutes = pomodoroSettings.Select(s => s.FocusIntervalInMinutes),
            PomodoroBreakIntervalInMinutes = pomodoroSettings.Select(s => s.BreakIntervalInMinutes),
            PomodoroCountdownTimer = pomodoroSettings.Select(s => s.CountdownTimer),
            PomodoroAutoStartFocus = pomodoroSettings.Select(s => s.AutoStartFocus),
            PomodoroAutoStartBreak = pomodoroSettings.Select(s => s.AutoStartBreak),
            PomodoroGlobalSoundEnabled = pomodoroSettings.Select(s => s.SoundsEnabled),
            PomodoroFocusSound = pomodoroSettings.Select(s => s.FocusSoundName),
            PomodoroShowNotifications = pomodoroSettings.Select(s => s.ShowNotifications),
            CalendarSnapDuration = importedLocalSettings.SnapDuration,
            CalendarSnapInitialLocation = importedLocalSettings.SnapInitialLocation,
            StartShortcutMode = importedLocalSettings.StartShortcutMode,
            ProjectShortcutEnabled = importedLocalSettings.ProjectShortcutEnabled,
            TagsShortcutEnabled = importedLocalSettings.TagsShortcutEnabled,
            ActivityTimelineSyncEvents = activityTimelineSettings.Select(s => s.SyncEvents),
            ActivityTimelineGroupingMethod = activityTimelineSettings.Select(s => s.GroupingMethod),
            ActivityTimelineGroupingInterval = activityTimelineSettings.Select(s => s.GroupingInterval),
            AutotrackingEnabled = importedLocalSettings.AutotrackingEnabled,
            AutotrackingRulesUpdated = shouldImportAutotrackingRules
        };

        // This must run before Update, because it fills DefaultProjectId and DefaultTaskId on the
        // same DTO.
        await updateDefaultProjectSetting(
            updateDto,
            workspaceLocalId,
            importedLocalSettings.DefaultProjectName,
            importedLocalSettings.DefaultTaskName);
        await preferencesInteractorFactory.Update(updateDto).Execute();
    }

    /// <summary>
    /// Matching is by exact, case-sensitive name, and the first match wins. A blank or unknown
    /// project name leaves the DTO unchanged. The task is searched among all of the workspace's
    /// tasks, not only the project's, and an unknown task name sets the project with a null task.
    /// </summary>
    private async Task updateDefaultProjectSetting(
        PreferencesDto updateDto,
        long workspaceLocalId,
        string projectName,
        string taskName)
    {
        Shared.Models.Project project = null;
        Shared.Models.Task task = null;

        if (string.IsNullOrWhiteSpace(projectName))
            return;

        var projects = await databaseQueryFactory.Entities
            .GetEntitiesForWorkspace<Shared.Models.Project>(
                workspaceLocalId,
                EntityIdType.Local,
                true)
            .Execute();

        project = projects?.FirstOrDefault((p) => p.Name == projectName);

        if (project == null)
            return;

        if (!string.IsNullOrWhiteSpace(taskName))
        {
            var tasks = await databaseQueryFactory.Entities
                .GetEntitiesForWorkspace<Shared.Models.Task>(
                    workspaceLocalId,
                    EntityIdType.Local,
                    true)
                .Execute();

            task = tasks?.FirstOrDefault((t) => t.Name == taskName);
        }

        updateDto.DefaultProjectId = project.Id;
        updateDto.DefaultTaskId = task?.Id;
    }

    /// <summary>
    /// Initialize is called only after the rules have been written to the database.
    /// </summary>
    private async Task importAutotrackingRules(ImmutableList<AutotrackingRuleDto> autotrackingRules)
    {
        await databaseQueryFactory.Autotracking.ImportAutotrackingRules(autotrackingRules).Execute();
        autotrackingService.Initialize();
    }
}
