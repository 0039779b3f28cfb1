/*
 * Decides whether the pomodoro mode setup item may be revealed, based on how many finished time
 * entries have a pomodoro-like length. Every new list of entries is recounted from scratch and
 * mapped to true or false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using Weldeza.Shared.Models.SetupAssistant;

namespace Weldeza.Core.Services.SetupAssistant
{
    public class PomodoroRevealStrategy : ISetupItemRevealStrategy
    {
        /// <summary>
        /// The bounds are inclusive and in seconds: 1200 to 1800 is 20 to 30 minutes.
        /// </summary>
        private const int minimumPomodoroEntries = 3;
        private const double pomodoroMinSeconds = 1200;
        private const double pomodoroMaxSeconds = 1800;

        public SetupAssistantItemType ItemType => SetupAssistantItemType.PomodoroMode;

        public IObservable<bool> CanReveal { get; }

        public PomodoroRevealStrategy(IObservable<IEnumerable<Shared.Models.TimeEntry>> allTimeEntries)
        {
            // Entries with a null Duration are skipped. For example, durations 1200, 1500, 1800
            // give three matches and true, while 1199 and 1801 never count.
            CanReveal = allTimeEntries
                .Select(entries => entries.Count(te =>
                    te.Duration is not null &&
                    te.Duration.Value >= pomodoroMinSeconds &&
                    te.Duration.Value <= pomodoroMaxSeconds) >= minimumPomodoroEntries);
        }
    }
}
