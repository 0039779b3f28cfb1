/*
 * Backs a tag-picking drop-down. While the drop-down is open, it loads tag suggestions for the
 * current search term and workspace and turns them into rows, or into a single empty-state row. It
 * also handles keyboard focus, toggling tags and creating a tag from the search text. Shared state
 * lives in behavior subjects: the rows, the focused index, a made-changes flag and the creation
 * permission. The constructor's subscriptions and the private helpers read and write these
 * subjects. Toggled or newly created tags go out through TagSelection, and closing after any
 * change emits ClosedAfterMadeChanges.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Weldeza.Core.Analytics;
using Weldeza.Core.Analytics.Events;
using Weldeza.Core.Desktop.UI.DropDowns.Shared;
using Weldeza.Core.Desktop.UI.ViewModels.Base;
using Weldeza.Shared;
using Weldeza.Shared.Analytics;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Extensions.Reactive;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Analytics;
using Weldeza.Shared.Models.DTO;
using Weldeza.Shared.Models.DropDowns;
using WeldezaReactiveUI = ReactiveUI.ReactiveObject;
using Weldeza.Core.Interactors;


namespace Weldeza.Core.Desktop.UI.DropDowns.Tags
{
    public class TagsDropDownViewModel : WeldezaReactiveUI, ILoadableViewModel<TagsDropDownViewModel.Input>
    {
        private readonly IInteractorFactory interactorFactory;
        private readonly IAnalyticsService analyticsService;
        /// <summary>
        /// Set to true by a toggle or a successful create, read when the drop-down closes, and
        /// reset to false on every open or close transition.
        /// </summary>
        private readonly BehaviorSubject<bool> madeChanges;
        private readonly BehaviorSubject<ImmutableList<IDropDownItemViewModel>> results;
        /// <summary>
        /// Null means no row is focused; otherwise it is an index into the current contents of
        /// results.
        /// </summary>
        private readonly BehaviorSubject<int?> focusedIndex;
        private readonly Subject<TagItemViewModel> tagToggled;

        /// <summary>
        /// Decides each row's initial checked state and puts selected tags first when sorting.
        /// </summary>
        private readonly Func<Tag, bool> isTagSelected;
        private readonly EntityCreationOrigin entityCreationOrigin;

        /// <summary>
        /// Starts false, so creation stays disabled until the workspace permission check for a set
        /// workspace returns true.
        /// </summary>
        private readonly BehaviorSubject<bool> hasTagCreationPermission;

        public BehaviorRelay<bool> IsDropDownOpen { get; }
        public IObservable<Unit> IsDropDownOpened { get; }
        public IObservable<Unit> ClosedAfterMadeChanges { get; }

        [Reactive]
        public string SearchTerm { get; set; }

        public IObservable<ImmutableList<IDropDownItemViewModel>> Results { get; }
        public BehaviorRelay<DropDownKeyboardOperation> KeyPressed { get; }
        public IObservable<int> FocusedIndex { get; }
        public IObservable<Unit> ResetScrollToTop { get; }
        public IObservable<TagItemViewModel> TagSelection { get; }

        public BehaviorRelay<long?> WorkspaceId { get; }

        public BehaviorRelay<bool> IsCreateNewTagButtonVisible { get; }

        public IObservable<bool> IsCreateNewTagButtonEnabled { get; }

        public ReactiveCommand<EntityCreationAction, Unit> CreateNewTag { get; }

        public IObservable<bool> HasTagCreationPermission { get; }

        /// <summary>
        /// Emits when creating a tag from the search becomes possible.
        /// </summary>
        public IObservable<Unit> OpenCreateStateObservable { get; }

        /// <summary>
        /// The name a new tag would get while creating one is possible.
        /// </summary>
        public IObservable<string> UseCreateStateObservable { get; }

        public record Input(Func<Tag, bool> IsTagSelected, EntityCreationOrigin EntityCreationOrigin);

        /// <summary>
        /// Record equality lets DistinctUntilChanged skip a reload when the search term, workspace
        /// and open state repeat.
        /// </summary>
        private record TagsListUpdateInfo(string SearchTerm, long WorkspaceId, bool IsDropDownOpen);

        private record KeyboardNavigationEvent(
            DropDownKeyboardOperation Operation,
            int CurrentIndex,
            ImmutableList<IDropDownItemViewModel> Items
        );

        private readonly Subject<Unit> closedAfterMadeChanges = new Subject<Unit>();

        public TagsDropDownViewModel(
            ISchedulerProvider schedulerProvider,
            IInteractorFactory interactorFactory,
            IAnalyticsService analyticsService,
            Input input)
        {
            this.interactorFactory = interactorFactory;
            this.analyticsService = analyticsService;
            isTagSelected = input.IsTagSelected;
            entityCreationOrigin = input.EntityCreationOrigin;

            madeChanges = new BehaviorSubject<bool>(false);
            results = new BehaviorSubject<ImmutableList<IDropDownItemViewModel>>(ImmutableList<IDropDownItemViewModel>.Empty);
            focusedIndex = new BehaviorSubject<int?>(null);
            tagToggled = new Subject<TagItemViewModel>();
            hasTagCreationPermission = new BehaviorSubject<bool>(false);

            SearchTerm = "";
            IsDropDownOpen = new BehaviorRelay<bool>(false);
            KeyPressed = new BehaviorRelay<DropDownKeyboardOperation>(DropDownKeyboardOperation.None);
            WorkspaceId = new BehaviorRelay<long?>(null);
            IsCreateNewTagButtonVisible = new BehaviorRelay<bool>(true);

            var isOpen = IsDropDownOpen.DistinctUntilChanged();
            IsDropDownOpened = isOpen.Where(open => open).SelectUnit();
            ClosedAfterMadeChanges = closedAfterMadeChanges.AsObservable();
            Results = results.AsObservable();
            // Drops the null "nothing focused" state, so subscribers only see real row indices.
            FocusedIndex = focusedIndex.Where(index => index.HasValue).Select(index => index.Value);
            ResetScrollToTop = this.WhenAnyValue(vm => vm.SearchTerm).SelectUnit();
            TagSelection = tagToggled.AsObservable();
            HasTagCreationPermission = hasTagCreationPermission.AsObservable();
            CreateNewTag = ReactiveCommand.CreateFromTask<EntityCreationAction>(createTag);
            // Recomputed whenever the rows or the permission change; the match test reads
            // SearchTerm at the moment the rows arrive.
            IsCreateNewTagButtonEnabled = results.Select(canCreateTagFromPartialMatch)
                .CombineLatest(hasTagCreationPermission, isCreateTagEnabled);
            OpenCreateStateObservable = IsCreateNewTagButtonEnabled.DistinctUntilChanged().Where(canCreate => canCreate).SelectUnit();
            // Unlike OpenCreateStateObservable, this emits on every true value, not only on
            // changes, and carries the SearchTerm current at that moment.
            UseCreateStateObservable = IsCreateNewTagButtonEnabled.Where(canCreate => canCreate).Select(_ => SearchTerm);

            // A session of the open drop-down reports on closing whether anything was toggled or
            // created in it.
            isOpen.Subscribe(open =>
            {
                // IsDropDownOpen starts false and madeChanges starts false, so the initial
                // emission reports nothing.
                if (!open && madeChanges.Value)
                    closedAfterMadeChanges.OnNext(Unit.Default);
                madeChanges.OnNext(false);
            });

            // Switch drops the permission check for a previous workspace, so a late reply for an
            // old workspace cannot override the current one. The create button's visibility
            // follows the permission.
            WorkspaceId
                .WhereNotNull()
                .Select(id => canWorkspaceCreateTags(id.Value))
                .Switch()
                .Subscribe(canCreate =>
                {
                    hasTagCreationPermission.OnNext(canCreate);
                    IsCreateNewTagButtonVisible.Accept(canCreate);
                });

            // The list is loaded while the drop-down is open, so the checked rows match the
            // selection at the time it opens.
            this.WhenAnyValue(vm => vm.SearchTerm)
                .CombineLatest(WorkspaceId, isOpen, createUpdateInfo)
                .WhereNotNull()
                .Where(info => info.IsDropDownOpen)
                .DistinctUntilChanged()
                .Select(info => getItems(info).ToObservable())
                .Switch()
                .ObserveOn(schedulerProvider.MainScheduler)
                .Subscribe(items =>
                {
                    // Cleared before the rows are replaced, so the old index never points into the
                    // new list, which may be shorter.
                    focusedIndex.OnNext(null);
                    results.OnNext(items);
                    focusFirstTagIfPossible(items, IsDropDownOpen.Value);
                });

            // With nothing focused, both Up and Down become Down from the last row, which wraps to
            // the first. For example, with 5 rows, (4 + 1 + 5) % 5 = 0.
            KeyPressed
                .Where(op => op == DropDownKeyboardOperation.Up || op == DropDownKeyboardOperation.Down)
                .Where(_ => IsDropDownOpen.Value)
                .Select(op => new KeyboardNavigationEvent(
                    focusedIndex.Value is null ? DropDownKeyboardOperation.Down : op,
                    focusedIndex.Value ?? results.Value.Count - 1,
                    results.Value))
                .Subscribe(focusNextItem);

            // The Up/Down handler above already skipped this key because the drop-down was closed,
            // so the first Down only opens the list.
            KeyPressed
                .Where(op => op == DropDownKeyboardOperation.Down && !IsDropDownOpen.Value)
                .Subscribe(_ => IsDropDownOpen.Accept(true));

            KeyPressed
                .Where(op => op == DropDownKeyboardOperation.Close)
                .Subscribe(_ => IsDropDownOpen.Accept(false));

            // Enter toggles the focused tag; with no tag to toggle it creates one from the search.
            KeyPressed
                .Where(op => op == DropDownKeyboardOperation.Select)
                .Subscribe(_ =>
                {
                    // A tag is toggled only when the list is not an empty state and the focused
                    // row is a tag row. Otherwise the key falls through to creation, which still
                    // needs the search to have no exact match.
                    if (!isEmptyState(results.Value) && focusedIndex.Value is { } index && results.Value[index] is TagItemViewModel tag)
                        selectItem(tag);
                    else if (canCreateTagFromPartialMatch(results.Value))
                        CreateNewTag.Execute(EntityCreationAction.Keyboard).Subscribe();
                });

            // Ctrl+Enter creates a tag even while a tag row is focused, as long as no listed tag
            // matches the search exactly.
            KeyPressed
                .Where(op => op == DropDownKeyboardOperation.ControlSelect)
                .Where(_ => canCreateTagFromPartialMatch(results.Value))
                .Select(_ => EntityCreationAction.Keyboard)
                .InvokeCommand(CreateNewTag);
        }

        /// <summary>
        /// groupTags produces an empty-state row only as the sole row, so checking the first row is
        /// enough.
        /// </summary>
        private bool isEmptyState(ImmutableList<IDropDownItemViewModel> items)
        {
            var firstItem = items.FirstOrDefault();

            if (firstItem is NoEntityItemViewModel || firstItem is NoMatchingEntitiesItemViewModel)
                return true;

            return false;
        }

        /// <summary>
        /// Returns silently without permission, without a workspace or with an empty search. A null
        /// result from the interactor is tracked as a failure.
        /// </summary>
        private async Task createTag(EntityCreationAction entityCreationAction)
        {
            if (!hasTagCreationPermission.Value)
                return;

            if (!WorkspaceId.Value.HasValue)
                return;

            if (string.IsNullOrEmpty(SearchTerm))
                return;

            var tagDto = new CreateTagDto(SearchTerm, WorkspaceId.Value.Value, entityCreationOrigin, entityCreationAction);

            var tag = await interactorFactory.Tags.Create(tagDto).Execute();

            if (tag is null)
            {
                analyticsService.Track(new CreateTagFailedEvent(entityCreationOrigin, entityCreationAction));
                return;
            }

            var itemViewModelDto = TagItemViewModel.CreateFrom(tag);

            // The new tag is emitted as if it had been toggled. Clearing the search then triggers
            // a reload while open and a scroll reset.
            tagToggled.OnNext(itemViewModelDto);
            SearchTerm = "";
            madeChanges.OnNext(true);
        }

        /// <summary>
        /// Example: with the search "bug", rows "Bugs" and "Debug" give true; a row "BUG" gives
        /// false because the comparison ignores case. An empty list always gives false.
        /// </summary>
        private bool canCreateTagFromPartialMatch(ImmutableList<IDropDownItemViewModel> items)
        {
            if (items.Count == 0)
                return false;

            return resultsDoNotContainFullMatch(items);
        }

        /// <summary>
        /// A blank or whitespace-only search never counts as creatable. Only tag rows are compared;
        /// empty-state rows never match.
        /// </summary>
        private bool resultsDoNotContainFullMatch(ImmutableList<IDropDownItemViewModel> results)
            => !string.IsNullOrWhiteSpace(SearchTerm) &&
               !results.OfType<TagItemViewModel>()
                .Any(tag => string.Equals(tag.Name, SearchTerm, StringComparison.OrdinalIgnoreCase));

        private void focusFirstTagIfPossible(ImmutableList<IDropDownItemViewModel> results, bool isOpened)
        {
            // Closed lists keep no focus, so focus is only applied while the drop-down is open.
            if (!isOpened) return;

            var newFocusedIndex = results.Any() ? 0 : (int?)null;
            focusedIndex.OnNext(newFocusedIndex);
            // focusedIndex was already updated, so both arguments equal the new index. The net
            // effect is marking row 0 as focused.
            updateFocusedItem(focusedIndex.Value, newFocusedIndex, results);
        }

        /// <summary>
        /// Returning null here lets WhereNotNull hold back updates until a workspace exists.
        /// </summary>
        private static TagsListUpdateInfo createUpdateInfo(string searchTerm, long? workspaceId, bool isDropDownOpen)
            => workspaceId is null ? null : new TagsListUpdateInfo(searchTerm, workspaceId.Value, isDropDownOpen);

        /// <summary>
        /// Also passed to each row as its callback. The focus moves to the toggled row's own index,
        /// which may differ from the keyboard-focused row.
        /// </summary>
        private void selectItem(TagItemViewModel viewModel)
        {
            madeChanges.OnNext(true);
            viewModel.IsChecked = !viewModel.IsChecked;
            var oldIndex = focusedIndex.Value;
            var newIndex = viewModel.Index;
            tagToggled.OnNext(viewModel);
            focusedIndex.OnNext(viewModel.Index);
            updateFocusedItem(oldIndex, newIndex, results.Value);
        }

        /// <summary>
        /// If the first row is not a tag, the list is an empty state and there is nothing to move
        /// through.
        /// </summary>
        private void focusNextItem(KeyboardNavigationEvent keyboardEvent)
        {
            var (op, index, items) = keyboardEvent;

            if (op != DropDownKeyboardOperation.Down && op != DropDownKeyboardOperation.Up)
                return;

            if (items.Count == 0)
                return;

            if (!(items.First() is TagItemViewModel))
                return;

            var delta = keyboardEvent.Operation == DropDownKeyboardOperation.Down ? 1 : -1;
            // Adding items.Count keeps the sum non-negative when moving up from the top. For
            // example, with 3 rows, (0 - 1 + 3) % 3 = 2, the last row.
            var newIndex = (keyboardEvent.CurrentIndex + delta + items.Count) % items.Count;
            updateFocusedItem(index, newIndex, items);
            focusedIndex.OnNext(newIndex);
        }

        /// <summary>
        /// Both indices must be within items. Rows that are not tag rows are left untouched.
        /// </summary>
        private static void updateFocusedItem(int? previousIndex, int? newIndex, ImmutableList<IDropDownItemViewModel> items)
        {
            if (previousIndex.HasValue && items[previousIndex.Value] is ITagDropDownItemViewModel oldItem)
                oldItem.IsFocused = false;

            if (newIndex.HasValue && items[newIndex.Value] is ITagDropDownItemViewModel newItem)
                newItem.IsFocused = true;
        }

        private async Task<ImmutableList<IDropDownItemViewModel>> getItems(TagsListUpdateInfo updateInfo)
        {
            var request = new TagsDropDownRequest(updateInfo.SearchTerm, updateInfo.WorkspaceId);
            // The result is cast with "as", so a result of another type reaches groupTags as null.
            return await interactorFactory.AutoComplete.GetDropDownResults(request).Execute()
                .Select(result => groupTags(result as TagsDropDownResults));
        }

        /// <summary>
        /// Produces one of three shapes: a no-tags row, a no-matching-tags row, or the sorted tag
        /// rows.
        /// </summary>
        private ImmutableList<IDropDownItemViewModel> groupTags(TagsDropDownResults results)
        {
            var builder = ImmutableList.CreateBuilder<IDropDownItemViewModel>();

            var tagSuggestions = results.Tags;

            if (!results.HasTags)
            {
                // The hint text is left empty when the create button is hidden, since it would
                // point to an action that is not shown.
                builder.Add(new NoEntityItemViewModel(
                    Resources.TagsDropDownNoTagsTitle,
                    IsCreateNewTagButtonVisible.Value ? Resources.TagsDropDownNoTagsDescription : ""));
            }
            else if (tagSuggestions.IsEmpty)
            {
                builder.Add(new NoMatchingEntitiesItemViewModel(
                    Resources.TagsDropDownNoMatchingTagsTitle,
                    IsCreateNewTagButtonVisible.Value ? Resources.TagsDropDownNoMatchingTagsDescription : ""));
            }
            else
            {
                // Selected tags come first, then by name. The index given by Select's overload is
                // the position after sorting, which matches the list index that focus uses.
                var items = tagSuggestions
                    .OrderByDescending(tag => isTagSelected(tag))
                    .ThenBy(tag => tag.Name)
                    .Select(createViewModel);

                builder.AddRange(items);
            }

            return builder.ToImmutable();
        }

        private TagItemViewModel createViewModel(Tag tag, int index)
            => new TagItemViewModel(tag, index, isTagSelected(tag), selectItem);

        /// <summary>
        /// Both conditions must hold: the search has no exact match and the workspace allows
        /// creating tags.
        /// </summary>
        private bool isCreateTagEnabled(bool hasPartialNameMatchOnly, bool hasCreatePermission)
            => hasPartialNameMatchOnly && hasCreatePermission;

        /// <summary>
        /// Wraps the permission task as an observable so it can be switched per workspace in the
        /// constructor.
        /// </summary>
        private IObservable<bool> canWorkspaceCreateTags(long workspaceId)
            => interactorFactory.Workspaces.IsFeaturePermissionAvailable(workspaceId, Feature.CreateTags)
                .Execute().ToObservable();
    }
}
