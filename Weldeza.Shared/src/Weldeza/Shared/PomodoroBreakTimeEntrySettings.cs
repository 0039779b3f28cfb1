namespace Weldeza.Shared
{
    /// <summary>
    /// How time entries of pomodoro breaks are marked: by this description and this tag.
    /// </summary>
    public static class PomodoroBreakTimeEntrySettings
    {
        public const string TagName = "pomodoro-break";

        public const string Description = "Pomodoro break";
    }
}
