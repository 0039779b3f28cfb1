/*
 * Wraps one goal for display: the constructor copies and formats the goal's values once into
 * read-only properties, works out whether editing and deletion are allowed, and wires three
 * commands. EditGoal and DeleteGoal check those permissions again before showing their dialogs,
 * and DeleteGoal removes the goal by its local id only after the dialog answers true. ViewReports
 * returns a detailed-reports link built from the goal's workspace, current recurrence, projects
 * and tags. Equality and hashing compare the displayed values plus three of the goal's dates, so a
 * list can tell when a goal's display has changed.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using ReactiveUI;
using Weldeza.Core.Analytics;
using Weldeza.Core.Desktop.UI.Navigation.DialogInteraction;
using Weldeza.Core.Desktop.UI.ViewModels;
using Weldeza.Core.Desktop.UI.ViewModels.Base;
using Weldeza.Core.Interactors;
using Weldeza.Shared;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Goals;

namespace Weldeza.Core.Desktop.UI.TimeEntryGrouping
{
    public class GoalViewModel : ReactiveObject
    {
        private readonly IInteractorFactory interactorFactory;
        /// <summary>
        /// The source goal is kept because deletion, the reports link and equality read values that
        /// are not copied into properties.
        /// </summary>
        private readonly Goal goal;

        public long Id { get; }
        public string Name { get; }
        public GoalIcon GoalIcon { get; }
        public int ProgressPercentage { get; }
        public string ProgressText { get; }
        public GoalStatus Status { get; }
        public GoalComparison Comparison { get; }
        public int Streak { get; }
        public bool IsDeletionAllowed { get; }
        public bool IsEditingAllowed { get; }
        public SyncStatus SyncStatus { get; }
        public string LastSyncErrorMessage { get; }
        
        public ViewModelInteraction<EditGoalViewModel> EditGoalDialog { get; }
        public ReactiveCommand<Unit, Unit> EditGoal { get; }
        public ReactiveCommand<Unit, Unit> DeleteGoal { get; }
        public ReactiveCommand<Unit, string> ViewReports { get; }
        
        public DeleteGoalDialogInteraction DeleteGoalDialog { get; } = new DeleteGoalDialogInteraction();
        
        public GoalViewModel(IRootViewModel rootViewModel, IInteractorFactory interactorFactory, Goal goal, DurationFormat durationFormat)
        {
            this.interactorFactory = interactorFactory;
            this.goal = goal;
            
            Id = goal.Id;
            Name = goal.Name;
            GoalIcon = goal.Icon;
            Status = goal.Status;
            Comparison = goal.Comparison;
            Streak = goal.Streak;
            
            var trackedFormatted = goal.Tracked.ToFormattedString(durationFormat);
            var targetFormatted = goal.Target.ToFormattedString(durationFormat);
            ProgressText = $"{trackedFormatted} / {targetFormatted}";
            // The tracked-to-target ratio becomes a whole percentage, clamped and then truncated.
            // For example, 45 minutes tracked against a 60-minute target gives 75, and 90 against
            // 60 gives 150, which is clamped to 100.
            ProgressPercentage = (int) (goal.Tracked / goal.Target * 100.0).Clamp(0.0, 100.0);
            
            SyncStatus = goal.SyncStatus;
            // A null error message becomes an empty string, so bindings and Equals see a single
            // value for no error.
            LastSyncErrorMessage = goal.LastSyncErrorMessage ?? "";
            // A goal with no server id may be edited whatever its permissions; otherwise the
            // Update permission is required. Deletion below follows the same rule with the Remove
            // permission.
            IsEditingAllowed = goal.Permissions.Contains(GoalPermission.Update) || goal.ServerId is null;
            // The lambda loads, through the root view model, an EditGoalViewModel set up to edit
            // this goal.
            EditGoalDialog = new ViewModelInteraction<EditGoalViewModel>(() => rootViewModel.Load<EditGoalViewModel, EditGoalViewModelInput>(EditGoalViewModelInput.Edit(goal)));
            EditGoal = ReactiveCommand.CreateFromTask(editGoal);
            
            IsDeletionAllowed = goal.Permissions.Contains(GoalPermission.Remove) || goal.ServerId is null;
            DeleteGoal = ReactiveCommand.CreateFromTask(deleteGoal);

            ViewReports = ReactiveCommand.Create(viewReports);
        }
        
        private async Task editGoal()
        {
            // The command is created without a can-execute condition, so this guard is what keeps
            // the dialog from opening when editing isn't allowed.
            if (!IsEditingAllowed)
                return;
            
            await EditGoalDialog.Handle();
        }

        private async Task deleteGoal()
        {
            if (!IsDeletionAllowed)
                return;

            var response = await DeleteGoalDialog.Handle();
            // Only a true answer deletes the goal; any other answer leaves it in place. The delete
            // interactor is given the goal's local id, marked as EntityIdType.Local.
            if (response == true)
            {
                await interactorFactory.Goals.Delete(new [] { goal.Id }, EntityIdType.Local).Execute();
            }
        }

        /// <summary>
        /// The link uses server ids: the workspace's id, and the ids of the goal's projects and
        /// tags with missing ones dropped. A missing recurrence start or end falls back to today's
        /// date.
        /// </summary>
        private string viewReports()
            => interactorFactory.Misc.GetDetailedReportsLink(ExternalLinkElement.GoalReports,
                    goal.Workspace.ServerId.Value,
                    goal.CurrentRecurrenceStartDate?.Date ?? DateTime.Today,
                    goal.CurrentRecurrenceEndDate?.Date ?? DateTime.Today,
                    goal.IsBillable,
                    goal.Projects.Select(p => p.ServerId).WhereNotNull(),
                    goal.Tags.Select(t => t.ServerId).WhereNotNull())
                .Execute();

        public override bool Equals(object obj)
        {
            // A reference match returns at once, without comparing field by field.
            if (obj == this)
                return true;

            // The last three terms compare goal dates that have no property here, so a change in
            // the end date or current recurrence alone makes two view models unequal.
            return obj is GoalViewModel other
                   && Id == other.Id
                   && Name == other.Name
                   && GoalIcon == other.GoalIcon
                   && ProgressPercentage == other.ProgressPercentage
                   && ProgressText == other.ProgressText
                   && Status == other.Status
                   && Comparison == other.Comparison
                   && Streak == other.Streak
                   && IsDeletionAllowed == other.IsDeletionAllowed
                   && IsEditingAllowed == other.IsEditingAllowed
                   && SyncStatus == other.SyncStatus
                   && LastSyncErrorMessage == other.LastSyncErrorMessage
                   && goal.EndDate == other.goal.EndDate
                   && goal.CurrentRecurrenceStartDate == other.goal.CurrentRecurrenceStartDate
                   && goal.CurrentRecurrenceEndDate == other.goal.CurrentRecurrenceEndDate;
        }

        /// <summary>
        /// Hashes exactly the values Equals compares, so equal view models get equal hashes. A
        /// value added to one method must be added to the other.
        /// </summary>
        public override int GetHashCode()
        {
            var hash = new HashCode();
            hash.Add(Id);
            hash.Add(Name);
            hash.Add(GoalIcon);
            hash.Add(ProgressPercentage);
            hash.Add(ProgressText);
            hash.Add(Status);
            hash.Add(Comparison);
            hash.Add(Streak);
            hash.Add(IsDeletionAllowed);
            hash.Add(IsEditingAllowed);
            hash.Add(SyncStatus);
            hash.Add(LastSyncErrorMessage);
            hash.Add(goal.EndDate);
            hash.Add(goal.CurrentRecurrenceStartDate);
            hash.Add(goal.CurrentRecurrenceEndDate);
            
            return hash.ToHashCode();
        }
    }
}
