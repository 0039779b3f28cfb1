namespace Weldeza.Shared
{
    public record PomodoroSettings(
        bool IsEnabled,
        int FocusIntervalInMinutes,
        int BreakIntervalInMinutes,
        bool CountdownTimer,
        bool TrackBreaksAsTimeEntries,
        bool AutoStartFocus,
        bool AutoStartBreak,
        bool ShowNotifications,
        bool SoundsEnabled,
        string FocusSoundName)
    {
        /// <summary>
        /// Off, 25 minutes of focus and 5 of break, counting down, with notifications and the
        /// ticking sound.
        /// </summary>
        public static PomodoroSettings Default
            => new(false, 25, 5, true, false, false, false, true, true, Resources.Ticking);
    }
}
