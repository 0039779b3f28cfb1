/*
 * Writes a workspace's selected time entries to an indented JSON file, optionally with the user's
 * preferences and autotracking rules. The base class supplies the filtered time entries. When
 * configuration data is wanted, preferences become a settings record with the default project and
 * task resolved to names. Each rule becomes a record whose type-specific values are flattened into
 * a string dictionary. Both parts are packed into one export object and serialized in a single
 * pass.
 */
using System.Collections.Immutable;
using System.IO.Abstractions;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using Weldeza.Core.Services.DataManagement.Serialization;
using Weldeza.Shared.Models.Autotracking;
using Weldeza.Shared.Models.DTO;
using Weldeza.Storage.Queries;
using Weldeza.Storage.Settings;

namespace Weldeza.Core.Services.DataManagement
{
    public class JsonExportService : DataExportService, IExportService
    {
        private readonly ILocalSettings localSettings;
        private readonly IFileSystem fileSystem;
        private readonly JsonSerializerOptions serializerOptions;

        public JsonExportService(ILocalSettings localSettings, IDatabaseQueryFactory databaseQueryFactory, IFileSystem fileSystem)
            : base(databaseQueryFactory)
        {
            this.localSettings = localSettings;
            this.fileSystem = fileSystem;
            // Null properties are skipped, so when configuration data is excluded, the settings
            // and rules members are left out of the JSON entirely instead of being written as
            // null.
            serializerOptions = new JsonSerializerOptions
            {
                WriteIndented = true,
                DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
                Converters = { new TimeOfDayPeriodJsonConverter(), new WeekDaysCollectionJsonConverter() }
            };
        }

        public async Task Export(string fileName, ExportOptions options)
        {
            var timeEntries = await GetExportedTimeEntries(options);

            // Both configuration reads are skipped when configuration data is not wanted, which
            // ExportOptions always enforces for CSV.
            var settings = options.IncludeConfigurationData
                ? await getExportLocalSettings()
                : null;

            var autotrackingRules = options.IncludeConfigurationData
                ? await getExportAutotrackingRules()
                : null;

            var exportDataDto = new ExportDataDto(timeEntries, settings, autotrackingRules);
            var jsonString = JsonSerializer.Serialize(exportDataDto, serializerOptions);
            // The whole document is built in memory and then replaces any existing file at the
            // given path.
            fileSystem.File.WriteAllText(fileName, jsonString);
        }

        private async Task<LocalSettingsDto> getExportLocalSettings()
        {
            var defaultProjectName = await getDefaultProjectName();
            var defaultTaskName = await getDefaultTaskName();
            // Preferences are fetched here and again inside each of the two name lookups, so there
            // are three reads in total.
            var preferences = await DatabaseQueryFactory.Preferences.Get().Execute();

            // The proxy comes from local settings rather than from the stored preferences; every
            // other value except the two names is copied from preferences.
            return new LocalSettingsDto(
                preferences.ModifyOnStartTimeChange,
                preferences.TimeEntryStartStopInputMode,
                preferences.ReminderSettings,
                preferences.IdleDetectionSettings,
                localSettings.Proxy.CurrentValue,
                preferences.StopEntryOnShutdown,
                preferences.KeepWindowOnTop,
                preferences.ShowEventsInCalendar,
                preferences.Theme,
                preferences.StopContinueKeyboardShortcut,
                preferences.StopStartKeyboardShortcut,
                preferences.ShowHideWeldezaKeyboardShortcut,
                preferences.CalendarZoomLevel,
                defaultProjectName,
                defaultTaskName,
                preferences.UseMiniTimer,
                preferences.AutotrackingEnabled,
                preferences.PomodoroSettings,
                preferences.CalendarSnapInitialLocation,
                preferences.CalendarSnapDuration,
                preferences.StartShortcutMode,
                preferences.ProjectShortcutEnabled,
                preferences.TagsShortcutEnabled,
                preferences.ActivityTimelineSettings);
        }

        private async Task<string> getDefaultProjectName()
        {
            var preferences = await DatabaseQueryFactory.Preferences.Get().Execute();
            var defaultProjectId = preferences.DefaultProjectSettings.ProjectId;

            // Having no default project yields an empty string rather than null, and so does an id
            // whose project no longer exists.
            if (defaultProjectId == null)
                return "";

            var project = await DatabaseQueryFactory.Entities.GetById<Weldeza.Shared.Models.Project>(defaultProjectId.Value).Execute();
            return project?.Name ?? "";
        }

        private async Task<string>  getDefaultTaskName()
        {
            var preferences = await DatabaseQueryFactory.Preferences.Get().Execute();
            var defaultTaskId = preferences.DefaultProjectSettings.TaskId;

            // Mirrors the project lookup: a missing id or a missing task both give an empty
            // string.
            if (defaultTaskId == null)
                return "";

            var task = await DatabaseQueryFactory.Entities.GetById<Weldeza.Shared.Models.Task>(defaultTaskId.Value).Execute();
            return task?.Name ?? "";
        }

        private async Task<ImmutableList<AutotrackingRuleDto>> getExportAutotrackingRules()
        {
            var autotrackingRules = await DatabaseQueryFactory.Autotracking.GetAutotrackingRules().Execute();

            return autotrackingRules.Select(rule => new AutotrackingRuleDto(
                    rule.Type,
                    rule.Enabled,
                    rule.Description,
                    rule.ProjectName,
                    rule.TaskName,
                    rule.SkipWhenTimerIsRunning,
                    rule.StartWithoutConfirmation,
                    getParameters(rule),
                    rule.WorkspaceName))
                .ToImmutableList();
        }

        private static ImmutableDictionary<string, string> getParameters(AutotrackingRule rule)
        {
            // Keys are fixed strings and all values are text, so numbers are stored in their
            // string form.
            var parameters = ImmutableDictionary.CreateBuilder<string, string>();
            switch (rule)
            {
                case AtSpecificTimeRule _atSpecificTimeRule:
                    parameters.Add("WeekDays", _atSpecificTimeRule.WeekDays.ToString());
                    // Times are written as total seconds, so a 9:30 time of day is stored as
                    // 34200.
                    parameters.Add("TimeOfDay", _atSpecificTimeRule.TimeOfDay.TotalSeconds.ToString());
                    // Duration is optional, and its key is present only when a duration is set.
                    if (_atSpecificTimeRule.Duration is { } d)
                        parameters.Add("Duration", d.TotalSeconds.ToString());
                    break;
                case AppTitleKeywordRule appTitleKeywordRule:
                    parameters.Add("Keyword", appTitleKeywordRule.Keyword);
                    break;
                default:
                    // Any other rule type throws, which aborts the whole export before the file is
                    // written.
                    throw new System.InvalidOperationException("Unrecognized rule type.");
            }
            return parameters.ToImmutable();
        }
    }
}
