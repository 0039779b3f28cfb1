/*
 * Defines a fixed catalogue of setup assistant entries, each pairing a localized title and
 * subtitle with an icon path, an effort hint string and a SetupAssistantItemType. Each entry is a
 * static readonly instance built once when the type initializes, so it holds the Resources strings
 * read at that moment. Projects, Goals, Timeline, Reports and CalendarIntegration each have a
 * Generic and a Team entry that differ only in subtitle, while the other types have a Generic
 * entry alone. Because the type is a record, two entries are equal only when all five values
 * match.
 */
namespace Weldeza.Shared.Models.SetupAssistant
{
    public record SetupAssistantItem(
        string Title,
        string Subtitle,
        string IconPath,
        string EffortHint,
        SetupAssistantItemType Type)
    {
        /// <summary>
        /// Shared root for every icon path; the projects entries, for example, resolve to
        /// "/Resources/Graphics/projects-icon.png". Being const, it has its value before any static
        /// field initializer below runs, and changing it moves every icon at once.
        /// </summary>
        private const string resourcesPrefix = "/Resources/Graphics";

        /// <summary>
        /// IdleDetection has only a Generic entry; its TwoStepsOneMinute hint is the same string
        /// used by Reminders, Shortcuts, Tasks and Favorites.
        /// </summary>
        public static readonly SetupAssistantItem IdleDetectionGeneric = new SetupAssistantItem(
            Resources.IdleDetection,
            Resources.IdleDetectionGenericSubtitle,
            $"{resourcesPrefix}/idle-detection-icon.png",
            Resources.TwoStepsOneMinute,
            SetupAssistantItemType.IdleDetection);

        public static readonly SetupAssistantItem ProjectsGeneric = new SetupAssistantItem(
            Resources.Projects,
            Resources.ProjectsGenericSubtitle,
            $"{resourcesPrefix}/projects-icon.png",
            Resources.OneStepOneMinute,
            SetupAssistantItemType.Projects);

        /// <summary>
        /// Same title, icon, effort hint and Type as ProjectsGeneric, with only the subtitle
        /// differing, so a lookup by Type alone matches both entries and telling them apart needs
        /// Subtitle or record equality.
        /// </summary>
        public static readonly SetupAssistantItem ProjectsTeam = new SetupAssistantItem(
            Resources.Projects,
            Resources.ProjectsTeamSubtitle,
            $"{resourcesPrefix}/projects-icon.png",
            Resources.OneStepOneMinute,
            SetupAssistantItemType.Projects);

        /// <summary>
        /// Goals is the only type using the OneThreeStepsTwoMinutes hint, shared by both of its
        /// entries.
        /// </summary>
        public static readonly SetupAssistantItem GoalsGeneric = new SetupAssistantItem(
            Resources.Goals,
            Resources.GoalsGenericSubtitle,
            $"{resourcesPrefix}/goals-icon.png",
            Resources.OneThreeStepsTwoMinutes,
            SetupAssistantItemType.Goals);

        public static readonly SetupAssistantItem GoalsTeam = new SetupAssistantItem(
            Resources.Goals,
            Resources.GoalsTeamSubtitle,
            $"{resourcesPrefix}/goals-icon.png",
            Resources.OneThreeStepsTwoMinutes,
            SetupAssistantItemType.Goals);

        /// <summary>
        /// TwoStepsTwoMinutes is the most shared hint, used by both Timeline and Reports entries
        /// and by CalendarIntegration, Autotracker, BillableHours and Minitimer.
        /// </summary>
        public static readonly SetupAssistantItem TimelineGeneric = new SetupAssistantItem(
            Resources.Timeline,
            Resources.TimelineGenericSubtitle,
            $"{resourcesPrefix}/timeline-icon.png",
            Resources.TwoStepsTwoMinutes,
            SetupAssistantItemType.Timeline);

        public static readonly SetupAssistantItem TimelineTeam = new SetupAssistantItem(
            Resources.Timeline,
            Resources.TimelineTeamSubtitle,
            $"{resourcesPrefix}/timeline-icon.png",
            Resources.TwoStepsTwoMinutes,
            SetupAssistantItemType.Timeline);

        public static readonly SetupAssistantItem ReportsGeneric = new SetupAssistantItem(
            Resources.Reports,
            Resources.ReportsGenericSubtitle,
            $"{resourcesPrefix}/reports-icon.png",
            Resources.TwoStepsTwoMinutes,
            SetupAssistantItemType.Reports);

        public static readonly SetupAssistantItem ReportsTeam = new SetupAssistantItem(
            Resources.Reports,
            Resources.ReportsTeamSubtitle,
            $"{resourcesPrefix}/reports-icon.png",
            Resources.TwoStepsTwoMinutes,
            SetupAssistantItemType.Reports);

        /// <summary>
        /// The icon file is calendars-icon.png, plural unlike the type name, and the Team entry
        /// below points at the same file.
        /// </summary>
        public static readonly SetupAssistantItem CalendarIntegrationGeneric = new SetupAssistantItem(
            Resources.CalendarIntegration,
            Resources.CalendarIntegrationGenericSubtitle,
            $"{resourcesPrefix}/calendars-icon.png",
            Resources.TwoStepsTwoMinutes,
            SetupAssistantItemType.CalendarIntegration);

        public static readonly SetupAssistantItem CalendarIntegrationTeam = new SetupAssistantItem(
            Resources.CalendarIntegration,
            Resources.CalendarIntegrationTeamSubtitle,
            $"{resourcesPrefix}/calendars-icon.png",
            Resources.TwoStepsTwoMinutes,
            SetupAssistantItemType.CalendarIntegration);

        public static readonly SetupAssistantItem AutotrackerGeneric = new SetupAssistantItem(
            Resources.Autotracker,
            Resources.AutotrackerGenericSubtitle,
            $"{resourcesPrefix}/autotracker-icon.png",
            Resources.TwoStepsTwoMinutes,
            SetupAssistantItemType.Autotracker);

        public static readonly SetupAssistantItem BillableHoursGeneric = new SetupAssistantItem(
            Resources.BillableHours,
            Resources.BillableHoursGenericSubtitle,
            $"{resourcesPrefix}/billable-icon.png",
            Resources.TwoStepsTwoMinutes,
            SetupAssistantItemType.BillableHours);

        public static readonly SetupAssistantItem RemindersGeneric = new SetupAssistantItem(
            Resources.Reminders,
            Resources.RemindersGenericSubtitle,
            $"{resourcesPrefix}/reminders-icon.png",
            Resources.TwoStepsOneMinute,
            SetupAssistantItemType.Reminders);

        public static readonly SetupAssistantItem TagsGeneric = new SetupAssistantItem(
            Resources.Tags,
            Resources.TagsGenericSubtitle,
            $"{resourcesPrefix}/tags-icon.png",
            Resources.OneStepOneMinute,
            SetupAssistantItemType.Tags);

        public static readonly SetupAssistantItem ShortcutsGeneric = new SetupAssistantItem(
            Resources.Shortcuts,
            Resources.ShortcutsGenericSubtitle,
            $"{resourcesPrefix}/shortcuts-icon.png",
            Resources.TwoStepsOneMinute,
            SetupAssistantItemType.Shortcuts);

        public static readonly SetupAssistantItem MinitimerGeneric = new SetupAssistantItem(
            Resources.Minitimer,
            Resources.MinitimerGenericSubtitle,
            $"{resourcesPrefix}/mini-timer-icon.png",
            Resources.TwoStepsTwoMinutes,
            SetupAssistantItemType.Minitimer);

        /// <summary>
        /// MobileApp is the only entry with the OneStepTwoMinutes hint.
        /// </summary>
        public static readonly SetupAssistantItem MobileAppGeneric = new SetupAssistantItem(
            Resources.MobileApp,
            Resources.MobileAppGenericSubtitle,
            $"{resourcesPrefix}/mobile-icon.png",
            Resources.OneStepTwoMinutes,
            SetupAssistantItemType.MobileApp);

        /// <summary>
        /// ManualMode and PomodoroMode share the OneStepOneMinute hint with Projects and Tags, but
        /// each keeps its own icon file.
        /// </summary>
        public static readonly SetupAssistantItem ManualModeGeneric = new SetupAssistantItem(
            Resources.ManualMode,
            Resources.ManualModeGenericSubtitle,
            $"{resourcesPrefix}/manual-mode-icon.png",
            Resources.OneStepOneMinute,
            SetupAssistantItemType.ManualMode);

        public static readonly SetupAssistantItem PomodoroModeGeneric = new SetupAssistantItem(
            Resources.PomodoroMode,
            Resources.PomodoroModeGenericSubtitle,
            $"{resourcesPrefix}/pomodoro-mode-icon.png",
            Resources.OneStepOneMinute,
            SetupAssistantItemType.PomodoroMode);

        /// <summary>
        /// Tasks and Favorites, like the other single-entry types, have no Team variant in this
        /// catalogue.
        /// </summary>
        public static readonly SetupAssistantItem TasksGeneric = new SetupAssistantItem(
            Resources.Tasks,
            Resources.TasksGenericSubtitle,
            $"{resourcesPrefix}/tasks-icon.png",
            Resources.TwoStepsOneMinute,
            SetupAssistantItemType.Tasks);

        public static readonly SetupAssistantItem FavoritesGeneric = new SetupAssistantItem(
            Resources.Favorites,
            Resources.FavoritesGenericSubtitle,
            $"{resourcesPrefix}/favorites-icon.png",
            Resources.TwoStepsOneMinute,
            SetupAssistantItemType.Favorites);
    }
}
