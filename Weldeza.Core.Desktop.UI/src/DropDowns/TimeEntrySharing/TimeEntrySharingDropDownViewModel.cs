/*
 * Drives a drop-down for choosing the workspace users and groups a time entry is shared with. On
 * activation it loads users and groups for the current workspace id, filters them by the trimmed
 * search term only while the drop-down is open, and orders them. It turns them into item view
 * models published through results. Up and Down keys move a wrapping focused index. Selecting an
 * item by key or callback toggles it in a selection manager, refreshes check marks and emits an
 * invitee update. madeChanges is cleared on each opening and gates ClosedAfterMadeChanges.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Disposables;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Weldeza.Core.Analytics;
using Weldeza.Core.Desktop.UI.Services;
using Weldeza.Core.Desktop.UI.Timer;
using Weldeza.Core.Desktop.UI.ViewModels.Base;
using Weldeza.Core.Desktop.UI.DropDowns.Shared;
using Weldeza.Core.Interactors;
using Weldeza.Core.Sync;
using Weldeza.Shared;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Extensions.Reactive;
using Weldeza.Core.Extensions;
using Weldeza.Shared.Models;
using Weldeza.Shared.Model.Extensions;
using Weldeza.Core.Services.Onboarding;
using static Weldeza.Shared.Extensions.CommonFunctions;

namespace Weldeza.Core.Desktop.UI.DropDowns.TimeEntrySharing
{
    public class TimeEntrySharingDropDownViewModel : ReactiveObject, ILoadableViewModel<TimeEntrySharingDropDownViewModel.Input>, IActivatableViewModel
    {
        /// <summary>
        /// The predicate seeds the selection manager, sorts users to the top and sets their initial
        /// check mark; the observable only triggers a tooltip refresh.
        /// </summary>
        public record Input(Func<UserAccount, bool> IsUserSelectedAsInvitee, IObservable<Unit> UsersUpdatedByParentViewModel);

        /// <summary>
        /// Latest combined inputs for filtering; createUpdateInfo yields null instead when there is
        /// no workspace id.
        /// </summary>
        private record UsersListUpdateInfo(
            string SearchTerm,
            long WorkspaceId,
            bool IsDropDownOpen,
            WorkspaceUsersAndGroups UsersAndGroups
        );

        /// <summary>
        /// The index is the one to step from, and the items are the snapshot the step is taken
        /// over.
        /// </summary>
        private record KeyboardNavigationEvent(
            DropDownKeyboardOperation Operation,
            int CurrentIndex,
            ImmutableList<IDropDownItemViewModel> Items
        );

        private readonly IInteractorFactory interactorFactory;
        private readonly IOnboardingService onboardingService;
        /// <summary>
        /// Assigned only on activation, as a replayed stream of the latest load for the current
        /// workspace.
        /// </summary>
        private IObservable<WorkspaceUsersAndGroups> usersAndGroups;
        private readonly Func<UserAccount, bool> isUserSelectedAsInvitee;
        private readonly IObservable<Unit> usersUpdatedByParentViewModel;
        /// <summary>
        /// Starts empty so that Value is always readable by selectItem and
        /// updateIsCheckedStatusForViewModels.
        /// </summary>
        private readonly BehaviorSubject<ImmutableList<IDropDownItemViewModel>> results = new BehaviorSubject<ImmutableList<IDropDownItemViewModel>>(ImmutableList<IDropDownItemViewModel>.Empty);
        private readonly Subject<TimeEntryUpdate> inviteesSelectionChanged = new Subject<TimeEntryUpdate>();
        /// <summary>
        /// Null means nothing is focused; FocusedIndex hides nulls, while keyboard navigation reads
        /// the raw value to detect that case.
        /// </summary>
        private readonly BehaviorSubject<int?> focusedIndex = new BehaviorSubject<int?>(null);
        private readonly ISchedulerProvider schedulerProvider;
        /// <summary>
        /// Set to true by selectItem and reset to false each time the drop-down opens.
        /// </summary>
        private readonly BehaviorSubject<bool> madeChanges = new BehaviorSubject<bool>(false);
        /// <summary>
        /// Rebuilt on every users-and-groups emission, so group selection state does not survive a
        /// reload; null until the first load.
        /// </summary>
        private UsersAndGroupsSelectionManager selectionManager;

        public ViewModelActivator Activator { get; } = new ViewModelActivator();

        public BehaviorRelay<long?> WorkspaceId { get; } = new BehaviorRelay<long?>(null);

        public IObservable<ImmutableList<IDropDownItemViewModel>> Results { get; private set; }

        public IObservable<Unit> ResetScrollToTop { get; private set; }

        [Reactive]
        public string SearchTerm { get; set; } = "";

        [Reactive]
        public string Tooltip { get; set; } = Resources.ShareWithTeammates;

        [Reactive]
        public bool IsButtonVisible { get; set; } = true;

        [Reactive]
        public bool ShowNoUsersLabel { get; set; } = false;

        public IObservable<TimeEntryUpdate> InviteeSelectionChanged { get; }

        public IObservable<int> FocusedIndex { get; private set; }

        public BehaviorRelay<bool> IsDropDownOpen { get; } = new BehaviorRelay<bool>(false);

        public IObservable<Unit> IsDropDownOpened { get; }

        public IObservable<Unit> ClosedAfterMadeChanges { get; private set; }

        public BehaviorRelay<DropDownKeyboardOperation> KeyPressed { get; } = new BehaviorRelay<DropDownKeyboardOperation>(DropDownKeyboardOperation.None);

        public TimeEntrySharingDropDownViewModel(IInteractorFactory interactorFactory, ISchedulerProvider schedulerProvider, IOnboardingService onboardingService, Input input)
        {
            this.schedulerProvider = schedulerProvider;
            this.interactorFactory = interactorFactory;
            this.onboardingService = onboardingService;

            isUserSelectedAsInvitee = input.IsUserSelectedAsInvitee;
            usersUpdatedByParentViewModel = input.UsersUpdatedByParentViewModel;

            InviteeSelectionChanged = inviteesSelectionChanged.AsObservable();

            Results = results.AsObservable();

            // The relay starts at false, so this emits once per transition to open and never for
            // the initial value.
            IsDropDownOpened = IsDropDownOpen.DistinctUntilChanged()
                .Where(IsTrue)
                .ObserveOn(schedulerProvider.MainScheduler)
                .SelectUnit();

            FocusedIndex = focusedIndex
                .AsObservable()
                .WhereHasValue();

            // StartWith(true) turns the relay's initial false into a transition, but madeChanges
            // is false then, so the gate holds it back; later an emission follows only when the
            // drop-down closes while madeChanges is true.
            ClosedAfterMadeChanges = IsDropDownOpen
                .StartWith(true)
                .DistinctUntilChanged()
                .Where(IsFalse)
                .WhereLatestFrom(madeChanges)
                .SelectUnit()
                .Share();

            // Every subscription below is tied to the activation's disposable and ends on
            // deactivation.
            this.WhenActivated(onActivated);
        }

        /// <summary>
        /// The manager is seeded with the server ids of users the parent already reports as
        /// invitees.
        /// </summary>
        private void setupSelectionManager(WorkspaceUsersAndGroups usersAndGroups)
        {
            selectionManager = new UsersAndGroupsSelectionManager(usersAndGroups);
            var alreadySelected = usersAndGroups.Users
                .Where(isUserSelectedAsInvitee)
                .Select(u => u.ServerId);
            selectionManager.Initialize(alreadySelected);
        }

        private void onActivated(CompositeDisposable disposable)
        {
            // Shared and replayed so the loader and the list pipeline see the same latest id.
            var workspaceId = WorkspaceId
                .DistinctUntilChanged()
                .ShareReplay(1);

            // Trimming makes "ann " equal "ann", so whitespace-only edits do not refilter.
            var searchTerm = this.WhenAnyValue(vm => vm.SearchTerm)
                .Select(s => s.Trim())
                .DistinctUntilChanged();

            // Switch drops a pending load when the workspace id changes.
            this.usersAndGroups = workspaceId
                .Switch(getWorkspaceUsersAndGroups)
                .ShareReplay(1);

            // Subscribed ahead of the list pipeline below, which reads selectionManager while
            // ordering and building items.
            this.usersAndGroups
                .Subscribe(setupSelectionManager)
                .DisposeWith(disposable);

            // CombineLatest waits for all four inputs; the open flag starts false, so the list is
            // empty until the drop-down opens.
            searchTerm.CombineLatest(
                    workspaceId,
                    IsDropDownOpen,
                    this.usersAndGroups,
                    createUpdateInfo)
                .Select(getUsersAndGroups)
                .Select(orderedBySelectionTypeAndName)
                .Select(createTimeEntrySharingDropDownItemViewModels)
                .ObserveOn(schedulerProvider.MainScheduler)
                .Subscribe(results)
                .DisposeWith(disposable);

            // Every new list, including the empty list on close, asks the view to scroll to the
            // top.
            ResetScrollToTop = Results.SelectUnit();

            // Clears the search only on an open-to-closed change, so reopening shows the
            // unfiltered list.
            IsDropDownOpen.WherePrevious(IsTrue)
                .Where(IsFalse)
                .ObserveOn(schedulerProvider.MainScheduler)
                .Subscribe(_ => SearchTerm = "")
                .DisposeWith(disposable);

            // With no focus the press is treated as Down from the last index, so it lands on item
            // 0: with 5 items, (4 + 1 + 5) % 5 = 0.
            KeyPressed.Where(op => op == DropDownKeyboardOperation.Down || op == DropDownKeyboardOperation.Up)
                .WithLatestFrom(focusedIndex, Results, (op, index, users) => new KeyboardNavigationEvent(index.HasValue ? op : DropDownKeyboardOperation.Down, index ?? users.Count - 1, users))
                .Subscribe(focusNextItem)
                .DisposeWith(disposable);

            // Acts on the focused index, skips an empty list, and ignores items that are not
            // sharing items.
            KeyPressed.Where(op => op == DropDownKeyboardOperation.Select)
                .SelectLatestFrom(FocusedIndex)
                .WhereLatestFrom(Results, r => !r.IsEmpty)
                .WithLatestFrom(Results, (index, users) => users[index])
                .OfType<TimeEntrySharingDropDownItemViewModel>()
                .Subscribe(selectItem)
                .DisposeWith(disposable);

            // Each new list while open focuses its first item, so filtering moves focus back to
            // the top.
            results
                .CombineLatest(IsDropDownOpen, (items, isOpen) => (items, isOpen))
                .Subscribe(e => focusFirstUserIfPossible(e.Item1, e.Item2))
                .DisposeWith(disposable);

            KeyPressed.Where(op => op == DropDownKeyboardOperation.Close)
                .SelectValue(false).SubscribeWithRelay(IsDropDownOpen)
                .DisposeWith(disposable);

            // StartWith(false) lets the first opening pass DistinctUntilChanged, so every opening
            // clears madeChanges.
            IsDropDownOpen
                .StartWith(false)
                .DistinctUntilChanged()
                .Where(IsTrue)
                .SelectValue(false)
                .Subscribe(madeChanges)
                .DisposeWith(disposable);

            // Recomputed when users reload or the parent signals that its invitees changed.
            usersAndGroups.CombineLatest(
                    usersUpdatedByParentViewModel,
                    (users, _) => users.Users.Where(isUserSelectedAsInvitee) as IEnumerable<UserAccount>)
                .Select(getSharingButtonTooltipText)
                .ObserveOn(schedulerProvider.MainScheduler)
                .Subscribe(tooltip => Tooltip = tooltip)
                .DisposeWith(disposable);

            // The button is hidden when the workspace has no users, whatever its groups.
            this.usersAndGroups.ObserveOn(schedulerProvider.MainScheduler)
                .Subscribe(usersAndGroups => IsButtonVisible = !usersAndGroups.Users.IsEmpty)
                .DisposeWith(disposable);

            // Also true while closed, since a closed drop-down always filters to an empty list.
            this.results.Select(r => r.Any())
                .ObserveOn(schedulerProvider.MainScheduler)
                .Subscribe(hasResults => ShowNoUsersLabel = !hasResults)
                .DisposeWith(disposable);

            // Reports each opening to onboarding.
            IsDropDownOpen
                .DistinctUntilChanged()
                .Where(IsTrue)
                .Subscribe(_ => onboardingService.TimeEntrySharingOnboarding.ReportTimeEntrySharingDropDownOpen());
        }

        /// <summary>
        /// No selected users gives the default sharing text; otherwise the selected names are
        /// formatted.
        /// </summary>
        private string getSharingButtonTooltipText(IEnumerable<UserAccount> users)
            => users.None() ? Resources.ShareWithTeammates : users.FormatUserNames();

        private static UsersListUpdateInfo createUpdateInfo(string searchTerm, long? workspaceId, bool isDropDownOpen, WorkspaceUsersAndGroups usersAndGroups)
            => workspaceId.HasValue
                ? new UsersListUpdateInfo(searchTerm, workspaceId.Value, isDropDownOpen, usersAndGroups)
                : null;

        /// <summary>
        /// Returns an empty set when there is no workspace or the drop-down is closed, which
        /// empties the list and skips focusing. A blank search term matches every name; otherwise
        /// matching is a case-insensitive substring test on users and groups alike.
        /// </summary>
        private WorkspaceUsersAndGroups getUsersAndGroups(UsersListUpdateInfo update)
        {
            if (update == null || !update.IsDropDownOpen)
                return WorkspaceUsersAndGroups.Empty;

            bool NameMatchesSearchTerm(string name)
            {
                return string.IsNullOrWhiteSpace(update.SearchTerm) || name.ContainsIgnoringCase(update.SearchTerm);
            }

            var users = update.UsersAndGroups.Users
                .Where(u => NameMatchesSearchTerm(u.Name))
                .ToImmutableList();
            var groups = update.UsersAndGroups.Groups
                .Where(g => NameMatchesSearchTerm(g.Name))
                .ToImmutableList();

            return new WorkspaceUsersAndGroups(users, groups);
        }

        /// <summary>
        /// Does nothing while closed; otherwise it focuses item 0, or clears focus when the list is
        /// empty. Both indices passed below equal the new index, so item 0 ends up focused.
        /// </summary>
        private void focusFirstUserIfPossible(ImmutableList<IDropDownItemViewModel> results, bool isOpened)
        {
            if (!isOpened) return;

            int? index = !results.IsEmpty ? 0 : null;
            focusedIndex.OnNext(index);
            updateFocusedItem(focusedIndex.Value, index, results);
        }

        /// <summary>
        /// Steps the focus with wraparound and unfocuses the old item. Adding Count keeps the
        /// dividend non-negative, since C# % can return a negative result: with 3 items, Up from 0
        /// gives (0 - 1 + 3) % 3 = 2. Lists whose first item is not a sharing item are left alone.
        /// </summary>
        private void focusNextItem(KeyboardNavigationEvent keyboardEvent)
        {
            var (operation, index, users) = keyboardEvent;
            
            if (operation != DropDownKeyboardOperation.Down
                && operation != DropDownKeyboardOperation.Up)
                return;

            if (users.Count == 0) return;
            if (users.First() is not TimeEntrySharingDropDownItemViewModel) return;

            var operationStep = keyboardEvent.Operation == DropDownKeyboardOperation.Down ? 1 : -1;
            var newIndex = (keyboardEvent.CurrentIndex + operationStep + users.Count) % users.Count;

            updateFocusedItem(index, newIndex, users);

            focusedIndex.OnNext(newIndex);
        }

        /// <summary>
        /// Reached from the Select key and as the click callback handed to each item. It flags
        /// madeChanges first, toggles the item, and refreshes every check mark, because toggling a
        /// group or user can change others. It then emits the full set of selected user ids and
        /// moves focus to the item's index.
        /// </summary>
        private void selectItem(TimeEntrySharingDropDownItemViewModel viewModel)
        {
            madeChanges.OnNext(true);

            // Update the focused index to match the one that has been clicked on.
            var previous = focusedIndex.Value;
            var current = viewModel.Index;

            var selection = toggleUserOrGroup(viewModel);
            var selectedUsersServerIds = selection.SelectedUserServerIds;

            updateIsCheckedStatusForViewModels(selectedUsersServerIds);

            var update = new TimeEntryUpdate(Sharing: new TimeEntryUpdate.InviteesUpdate(selectedUsersServerIds));
            inviteesSelectionChanged.OnNext(update);

            focusedIndex.OnNext(viewModel.Index);
            updateFocusedItem(previous, current, results.Value);
        }

        /// <summary>
        /// Users are checked from the returned id set and groups from the manager; any other
        /// sharing item type throws.
        /// </summary>
        private void updateIsCheckedStatusForViewModels(ImmutableHashSet<long> selectedUsersServerIds)
        {
            foreach (var viewModel in results.Value.OfType<TimeEntrySharingDropDownItemViewModel>())
            {
                viewModel.IsChecked = viewModel switch
                {
                    TimeEntrySharingUserDropdownItemViewModel userItem =>
                        selectedUsersServerIds.Contains(userItem.User.ServerId),
                    TimeEntrySharingUserGroupDropdownItemViewModel groupItem =>
                        selectionManager.IsGroupSelected(groupItem.Group.Id),
                    _ => throw new InvalidOperationException()
                };
            }
        }

        /// <summary>
        /// Returns the manager's selection after the toggle, whose user ids feed the invitee
        /// update.
        /// </summary>
        private UsersAndGroupsSelectionManager.Selection toggleUserOrGroup(TimeEntrySharingDropDownItemViewModel viewModel)
            => viewModel switch
            {
                TimeEntrySharingUserDropdownItemViewModel userItem =>
                    selectionManager.ToggleUserSelection(userItem.User.ServerId),

                TimeEntrySharingUserGroupDropdownItemViewModel groupItem =>
                    selectionManager.ToggleUserGroupSelection(groupItem.Group.Id),

                _ => throw new InvalidOperationException()
            };

        /// <summary>
        /// Indices must lie within items; entries that are not sharing items keep their focus
        /// state.
        /// </summary>
        private static void updateFocusedItem(int? previousIndex, int? newIndex, ImmutableList<IDropDownItemViewModel> items)
        {
            if (previousIndex.HasValue && items[previousIndex.Value] is ITimeEntrySharingDropDownItemViewModel previousItem)
                previousItem.IsFocused = false;

            if (newIndex.HasValue && items[newIndex.Value] is ITimeEntrySharingDropDownItemViewModel nextItem)
                nextItem.IsFocused = true;
        }

        /// <summary>
        /// Sorts selected entries first, then groups before users (1 beats 0 descending), then by
        /// name. User selection comes from the parent's predicate, not the manager.
        /// </summary>
        private IEnumerable<Either<UserAccount, UserAccountGroup>> orderedBySelectionTypeAndName(WorkspaceUsersAndGroups usersAndGroups)
        {
            return enumerateWithUsersAndGroupsIntoOneCollection(usersAndGroups)
                .OrderByDescending(userOrGroup => userOrGroup.Match(user => isUserSelectedAsInvitee(user), group => selectionManager.IsGroupSelected(group.Id)))
                .ThenByDescending(userOrGroup => userOrGroup.Match(user => 0, group => 1))
                .ThenBy(userOrGroup => userOrGroup.Match(user => user.Name, group => group.Name));

            static IEnumerable<Either<UserAccount, UserAccountGroup>> enumerateWithUsersAndGroupsIntoOneCollection(WorkspaceUsersAndGroups usersAndGroups)
            {
                foreach (var user in usersAndGroups.Users)
                    yield return user;

                foreach (var group in usersAndGroups.Groups)
                    yield return group;
            }
        }

        /// <summary>
        /// A null id yields a single empty set instead of a workspace query.
        /// </summary>
        private IObservable<WorkspaceUsersAndGroups> getWorkspaceUsersAndGroups(long? id)
            => id is long workspaceId
                ? interactorFactory.Workspaces.GetUsersAndGroupsInWorkspace(workspaceId).Execute()
                : Observable.Return(WorkspaceUsersAndGroups.Empty);

        /// <summary>
        /// The indices *must* be in order, and correspond to the order of items in the resulting list.
        /// </summary>
        private ImmutableList<IDropDownItemViewModel> createTimeEntrySharingDropDownItemViewModels(IEnumerable<Either<UserAccount, UserAccountGroup>> items)
        {
            var builder = ImmutableList.CreateBuilder<IDropDownItemViewModel>();

            // Exactly one view model is added per entry, so each index equals its position in the
            // list, as selectItem and keyboard focus require.
            foreach (var (userOrGroup, index) in items.Indexed())
            {
                IDropDownItemViewModel viewModel = userOrGroup.Match<IDropDownItemViewModel>(
                    user => new TimeEntrySharingUserDropdownItemViewModel(user, index, isChecked: isUserSelectedAsInvitee(user), selectItem),
                    group => new TimeEntrySharingUserGroupDropdownItemViewModel(group, index, isChecked: selectionManager.IsGroupSelected(group.Id), selectItem)
                );
                builder.Add(viewModel);
            }

            return builder.ToImmutableList();
        }
    }
}
