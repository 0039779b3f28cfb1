/*
 * Decides when to show the hint on the share plus button. That step must be current, the shortcuts
 * flow must be completed, and the workspace of the running time entry must have at least two
 * users. The workspace check follows the running entry and queries again only when its workspace
 * changes. Opening the sharing drop-down finishes the step.
 */
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Weldeza.Core.Extensions;
using Weldeza.Core.Interactors;
using Weldeza.Shared;
using Weldeza.Shared.Analytics;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Onboarding;
using Weldeza.Storage.Queries;
using static Weldeza.Shared.Extensions.CommonFunctions;

namespace Weldeza.Core.Services.Onboarding
{
    public class TimeEntrySharingOnboardingFlow : OnboardingFlow, ITimeEntrySharingFlow
    {
        /// <summary>
        /// Kept so checkInviteesCount can query workspaces after construction.
        /// </summary>
        private readonly IInteractorFactory interactorFactory;

        private const int minimumNumberOfOtherUsersInWorkspace = 2;
        
        public IObservable<bool> ShowPlusShortcutHint { get; }
        
        public TimeEntrySharingOnboardingFlow(IInteractorFactory interactorFactory,
            IAnalyticsService analyticsService,
            IDatabaseQueryFactory databaseQueryFactory,
            ITimeService timeService,
            ISchedulerProvider schedulerProvider,
            IOnboardingService onboardingService)
            : base(
                interactorFactory,
                analyticsService,
                databaseQueryFactory,
                OnboardingFlowType.TimeEntrySharing,
                onboardingService,
                timeService,
                schedulerProvider)
        {
            this.interactorFactory = interactorFactory;
            
            // Null entries and entries without a workspace are dropped, and DistinctUntilChanged
            // skips repeated workspaces, so a new query runs only when the workspace changes.
            var availabilityByCheckingInviteesCount = interactorFactory
                .TimeEntries
                .ObserveRunningTimeEntry()
                .Execute()
                .Where(te => te is not null && te.Workspace is not null)
                .Select(te => te.Workspace)
                .DistinctUntilChanged()
                .Switch(checkInviteesCount);
            
            // CombineLatest needs a value from each source, so the hint produces nothing until a
            // running entry with a workspace has been checked.
            ShowPlusShortcutHint = Observable.CombineLatest(
                CurrentStep,
                OnboardingService.ShortcutsFeaturesVisibility.State,
                availabilityByCheckingInviteesCount,
                shouldShowHint);
        }

        /// <summary>
        /// Example: a result listing one user gives false, while two or more users give true.
        /// </summary>
        private IObservable<bool> checkInviteesCount(Workspace workspace)
            => interactorFactory
                .Workspaces
                .GetUsersAndGroupsInWorkspace(workspace.Id)
                .Execute()
                .Select(usersAndGroups => usersAndGroups.Users.Count >= minimumNumberOfOtherUsersInWorkspace);
        
        /// <summary>
        /// Depends on the shortcuts flow rather than basic onboarding, so this hint can only follow
        /// a completed shortcuts onboarding.
        /// </summary>
        private bool shouldShowHint(OnboardingStep step, OnboardingFlowState shortcutsFlowState, bool workspaceAvailable)
            => step != null
               && step is { Element: OnboardingElement.SharePlusButton }
               && shortcutsFlowState is OnboardingFlowState.Completed
               && workspaceAvailable;
        
        public async Task ReportTimeEntrySharingDropDownOpen()
        {
            // The property pattern also fails on a null step, so the report does nothing once the
            // flow has moved on or completed.
            if (CurrentStep.Value is { Element: OnboardingElement.SharePlusButton })
            {
                await MarkStepAsCompletedAndAdvanceToNext(CurrentStep.Value);
            }
        }
    }
}
