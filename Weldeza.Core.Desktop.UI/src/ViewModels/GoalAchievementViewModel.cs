/*
 * Prepares a finished goal for a celebration view: the constructor works out the name, whether the
 * streak shows and the streak text once, and the Done command acknowledges that goal by its id
 * through the goals interactor.
 */
using System;
using System.Reactive;
using ReactiveUI;
using System.Threading.Tasks;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Goals;
using Weldeza.Shared;
using Weldeza.Core.Interactors;

namespace Weldeza.Core.Desktop.UI.ViewModels
{
    public class GoalAchievementViewModel : ReactiveObject
    {
        private readonly IInteractorFactory interactorFactory;
        private readonly Goal goal;

        public string GoalName { get; }

        public bool IsStreakHidden { get; }

        public string StreakText { get; }

        public ReactiveCommand<Unit, Unit> Done { get; }

        public GoalAchievementViewModel(IInteractorFactory interactorFactory, Goal goal)
        {
            this.interactorFactory = interactorFactory;
            this.goal = goal;

            Done = ReactiveCommand.CreateFromTask(done);

            GoalName = goal.Name;
            // Streaks of 0 or 1 are hidden, so a streak first shows at 2.
            IsStreakHidden = goal.Streak <= 1;
            // Weekly goals use the week-streak format and every other recurrence the day one; for
            // example a streak of 3 fills the placeholder with "3".
            StreakText = string.Format(goal.Recurrence == GoalRecurrence.Weekly ? Resources.GoalCelebrationWeekStreak : Resources.GoalCelebrationDayStreak, $"{goal.Streak}");
        }

        /// <summary>
        /// Acknowledges the goal captured in the constructor.
        /// </summary>
        private async Task done()
            => await interactorFactory.Goals.AcknowledgeAchievedGoal(goal.Id).Execute();
    }
}
