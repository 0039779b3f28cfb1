/*
 * Runs a client picker drop-down: a search term and workspace id load a sorted list of client
 * items, keyboard keys move a wrapping focus over that list, and a chosen or newly created client
 * is published through ClientSelected. Term and workspace pairs feed the AutoComplete interactor,
 * and each answer replaces the results subject, which resets focus to the first item. State is
 * shared through behavior subjects whose current values the methods read directly, so results,
 * focus index, selection and creation permission are always read as they stand at the moment of a
 * call.
 */
using System;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using Weldeza.Core.Analytics;
using Weldeza.Core.Analytics.Events;
using Weldeza.Shared;
using Weldeza.Shared.Analytics;
using Weldeza.Core.Desktop.UI.DropDowns.Shared;
using Weldeza.Core.Desktop.UI.ViewModels.Base;
using Weldeza.Core.Interactors;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Extensions.Reactive;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Analytics;
using Weldeza.Shared.Models.DropDowns;
using Weldeza.Shared.Models.DTO;

using static Weldeza.Core.Desktop.UI.DropDowns.DropDownKeyboardOperation;
using Resources = Weldeza.Shared.Resources;

namespace Weldeza.Core.Desktop.UI.DropDowns.Clients
{
    public class ClientsDropDownViewModel : ReactiveObject, ILoadableViewModel<ClientsDropDownViewModel.Input>
    {
        /// <summary>
        /// Parameter type required by ILoadableViewModel; the constructor does not read it.
        /// </summary>
        public record Input(EntityCreationOrigin EntityCreationOrigin);

        /// <summary>
        /// Value equality of the record lets DistinctUntilChanged skip a reload when neither term
        /// nor workspace changed.
        /// </summary>
        private record ClientsListUpdateInfo(string SearchTerm, long WorkspaceId);

        private record KeyboardNavigationEvent(
            DropDownKeyboardOperation Operation,
            int CurrentIndex,
            ImmutableList<IDropDownItemViewModel> Items
            );

        private readonly IInteractorFactory interactorFactory;
        private readonly IAnalyticsService analyticsService;
        private readonly EntityCreationOrigin clientCreationOrigin;

        /// <summary>
        /// Holds client items, or a single placeholder item when nothing is found; starts empty.
        /// </summary>
        private readonly BehaviorSubject<ImmutableList<IDropDownItemViewModel>> results;
        private readonly BehaviorSubject<bool> isClientCreationAllowed;
        /// <summary>
        /// Null means no item is focused; FocusedIndex filters nulls out, so views only see real
        /// indices.
        /// </summary>
        private readonly BehaviorSubject<int?> focusedIndex;
        private readonly BehaviorSubject<ClientDropDownItemViewModel> clientSelected;

        public IObservable<ImmutableList<IDropDownItemViewModel>> Results { get; }
        public IObservable<Unit> ResetScrollToTop { get; }
        public BehaviorRelay<long?> WorkspaceId { get; }
        public BehaviorRelay<string> SearchTerm { get; }
        public BehaviorRelay<string> SearchTermUserInputRelay { get; }
        public IObservable<bool> IsCreateNewClientButtonEnabled { get; }
        public IObservable<bool> IsClientCreationAllowed { get; }
        public Relay<DropDownKeyboardOperation> KeyPressed { get; }
        public IObservable<int> FocusedIndex { get; }

        [Reactive]
        public bool IsOpen { get; set; }

        public IObservable<ClientDropDownItemViewModel> ClientSelected { get; set; }

        public ReactiveCommand<EntityCreationAction, Unit> CreateNewClient { get; }

        public ClientsDropDownViewModel(
            IInteractorFactory interactorFactory,
            IAnalyticsService analyticsService,
            ISchedulerProvider schedulerProvider)
        {
            this.analyticsService = analyticsService;
            this.interactorFactory = interactorFactory;

            results = new BehaviorSubject<ImmutableList<IDropDownItemViewModel>>(ImmutableList<IDropDownItemViewModel>.Empty);
            SearchTerm = new BehaviorRelay<string>(string.Empty);
            SearchTermUserInputRelay = new BehaviorRelay<string>(string.Empty);
            WorkspaceId = new BehaviorRelay<long?>(null);
            KeyPressed = new Relay<DropDownKeyboardOperation>();
            isClientCreationAllowed = new BehaviorSubject<bool>(false);
            focusedIndex = new BehaviorSubject<int?>(null);
            clientSelected = new BehaviorSubject<ClientDropDownItemViewModel>(null);

            Results = results.AsObservable();
            // Each new search term asks the view to scroll back to the top, since the list is
            // about to be replaced.
            ResetScrollToTop = SearchTerm.AsObservable().SelectUnit();
            IsClientCreationAllowed = isClientCreationAllowed.AsObservable();
            ClientSelected = clientSelected.AsObservable();
            FocusedIndex = focusedIndex.AsObservable().WhereHasValue();
            CreateNewClient = ReactiveCommand.CreateFromTask<EntityCreationAction>(createClient);

            // We can create a new client if the workspace allows it and the results present don't contain an exact match to the current search term.
            IsCreateNewClientButtonEnabled = Observable.CombineLatest(
                    isClientCreationAllowed,
                    results.Select(canCreateClientFromPartialMatch),
                    isCreateClientEnabled);

            // Nothing loads until a workspace id is known; each fetch runs on the main scheduler,
            // and SelectMany merges answers in the order they finish.
            var loadResults = Observable.CombineLatest(
                    SearchTerm,
                    WorkspaceId.WhereHasValue(),
                    createClientsListUpdateInfo)
                .DistinctUntilChanged()
                .SelectMany(updateInfo => Observable
                    .FromAsync(() => updateClientsList(updateInfo), schedulerProvider.MainScheduler))
                .Replay(1, schedulerProvider.MainScheduler);

            // With no focused item, any arrow key is treated as Down from the last index, so the
            // wrap-around lands on index 0. Only a key press emits; the focus and results are read
            // as they stand.
            var keyboardEventResults =
                KeyPressed.AsObservable().Where(op => IsOpen)
                    .Where(op => op == Down || op == Up)
                    .WithLatestFrom(focusedIndex, results, (op, index, items) => new KeyboardNavigationEvent(
                        index is null ? Down : op,
                        index ?? items.Count - 1,
                        items));

            // Typing any non-empty text opens the drop-down; clearing the text does not close it.
            SearchTermUserInputRelay
                .Where(searchTerm => searchTerm.Length > 0)
                .Subscribe(_ => IsOpen = true);

            // Connect starts the load pipeline without any subscriber, so results refresh for the
            // life of this view model.
            loadResults.Connect();

            keyboardEventResults
                .Subscribe(focusNextItem);

            // Each new workspace id triggers a permission check whose answer becomes the creation
            // flag.
            WorkspaceId
                .WhereHasValue()
                .SelectMany(canWorkspaceCreateClients)
                .Subscribe(isClientCreationAllowed.OnNext);

            // Every new list, including the initial empty one, moves focus to index 0, or clears
            // it when the list is empty.
            results
                .Subscribe(focusFirstClientIfPossible);

            // Down on a closed drop-down opens it; the navigation stream ignores keys while IsOpen
            // is false.
            KeyPressed
                .Where(op => op == Down)
                .Where(op => !IsOpen)
                .Subscribe(of => IsOpen = true);

            KeyPressed
                .Where(op => op == DropDownKeyboardOperation.Close)
                .Subscribe(op => IsOpen = false);

            // Select creates a client from the typed term only when no listed client matches it;
            // the permission check happens inside createClient.
            KeyPressed
                .Where(op => op == Select || op == ControlSelect)
                .Where(op => canCreateClientFromPartialMatch(results.Value))
                .SelectUnit()
                .Select(_ => EntityCreationAction.Keyboard)
                .InvokeCommand(CreateNewClient);
        }

        private ClientsListUpdateInfo createClientsListUpdateInfo(string searchTerm, long workspaceId)
            => new ClientsListUpdateInfo(searchTerm, workspaceId);

        /// <summary>
        /// True when the list holds a placeholder instead of clients; placeholders are only ever
        /// the first and single item.
        /// </summary>
        private bool isEmptyState(ImmutableList<IDropDownItemViewModel> items)
        {
            var first = items.FirstOrDefault();
            if (first is NoEntityItemViewModel || first is NoMatchingEntitiesItemViewModel)
                return true;

            return false;
        }

        /// <summary>
        /// On an empty trimmed term, clears the selection; on an exact, case-sensitive name match
        /// in the current results, selects that client; otherwise reverts the text. Example: with
        /// "Acme" selected and "Acm" typed, no item is named "Acm", so the term goes back to
        /// "Acme".
        /// </summary>
        public void NormalizeSelectedClient()
        {
            var searchTerm = SearchTerm.Value.Trim();
            if (searchTerm == string.Empty)
            {
                clientSelected.OnNext(null);
                return;
            }

            var relatedClient = results.Value.OfType<ClientDropDownItemViewModel>()
                .FirstOrDefault(c => c.Name == searchTerm);

            if (relatedClient != null)
            {
                clientSelected.OnNext(relatedClient);
                return;
            }

            SearchTerm.Accept(clientSelected.Value?.Name ?? string.Empty);
        }

        /// <summary>
        /// Sets the term after selecting, which also reloads the list filtered to that name.
        /// </summary>
        public void SelectClient(Client client)
        {
            var clientToSelect = ClientDropDownItemViewModel.CreateFrom(client);

            selectClient(clientToSelect);
            SearchTerm.Accept(client.Name);
        }

        /// <summary>
        /// An empty list never allows creation. A placeholder list still can: term "Foo" with only
        /// a no-matching item has no client item equal to "Foo", so this returns true.
        /// </summary>
        private bool canCreateClientFromPartialMatch(ImmutableList<IDropDownItemViewModel> items)
        {
            if (items.Count == 0)
                return false;

            return resultsDoNotContainFullMatch(items);
        }

        /// <summary>
        /// Comparison ignores case, so typing "acme" when "Acme" is listed counts as a full match
        /// and blocks creation; a blank term always returns false.
        /// </summary>
        private bool resultsDoNotContainFullMatch(ImmutableList<IDropDownItemViewModel> results)
        {
            return !string.IsNullOrWhiteSpace(SearchTerm.Value)
                   && results.OfType<ClientDropDownItemViewModel>().None(client => string.Equals(client.Name, SearchTerm.Value, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Index 0 is focused even when item 0 is a placeholder; updateFocusedItem marks only
        /// client items, so a placeholder just holds the index.
        /// </summary>
        private void focusFirstClientIfPossible(ImmutableList<IDropDownItemViewModel> results)
        {
            var currentIndex = !results.Any() ? null : (int?)0;
            updateFocusedItem(focusedIndex.Value, currentIndex, results);

            focusedIndex.OnNext(currentIndex);
        }

        /// <summary>
        /// Both indices must be valid positions in items; only client item view models carry the
        /// focus flag.
        /// </summary>
        private static void updateFocusedItem(int? previousIndex, int? newIndex, ImmutableList<IDropDownItemViewModel> items)
        {
            if (previousIndex.HasValue && items[previousIndex.Value] is IClientDropDownItemViewModel previousUserViewModel)
                previousUserViewModel.IsFocused = false;

            if (newIndex.HasValue && items[newIndex.Value] is IClientDropDownItemViewModel newUserViewModel)
                newUserViewModel.IsFocused = true;
        }

        private void focusNextItem(KeyboardNavigationEvent keyboardEvent)
        {
            var (operation, index, items) = keyboardEvent;

            if (operation != Down && operation != Up)
                return;

            if (items.Count == 0)
                return;

            // Placeholder lists are not navigable, so focus stays where it is.
            if (!(items.First() is ClientDropDownItemViewModel))
                return;

            var direction = keyboardEvent.Operation == DropDownKeyboardOperation.Down ? 1 : -1;
            // Adding Count keeps the dividend non-negative, because C# % keeps the sign. With 3
            // items, Up from 0 gives (0 - 1 + 3) % 3 = 2, and Down from 2 gives (2 + 1 + 3) % 3 =
            // 0.
            var nextIndex = (keyboardEvent.CurrentIndex + direction + items.Count) % items.Count;
            updateFocusedItem(index, nextIndex, items);
            focusedIndex.OnNext(nextIndex);
        }

        /// <summary>
        /// Awaiting the interactor's observable yields its last value, grouped into drop-down
        /// items.
        /// </summary>
        private async Task updateClientsList(ClientsListUpdateInfo updateInfo)
        {
            var request = new ClientsDropDownRequest(updateInfo.SearchTerm, updateInfo.WorkspaceId);

            var clients = await interactorFactory
                .AutoComplete
                .GetDropDownResults(request)
                .Execute()
                .Select(result => groupClients(result as ClientsDropDownResults));

            // Clearing focus before publishing the list stops focusFirstClientIfPossible from
            // reading the old index in the new list; with focus at 4 in a five-item list, a
            // two-item answer would otherwise index out of range.
            focusedIndex.OnNext(null);
            results.OnNext(clients);
        }

        /// <summary>
        /// Returns silently without permission. It needs a workspace id, which holds because the
        /// permission flag only turns true after one has arrived.
        /// </summary>
        private async Task createClient(EntityCreationAction entityCreationAction)
        {
            if (!isClientCreationAllowed.Value)
                return;

            if (string.IsNullOrWhiteSpace(SearchTerm.Value))
            {
                // A blank term cannot name a client, so only a failure event is tracked.
                analyticsService.Track(new CreateClientFailedEvent(
                    clientCreationOrigin,
                    entityCreationAction));
                return;
            }

            var clientDto = new CreateClientDto(
                SearchTerm.Value,
                WorkspaceId.Value.Value,
                clientCreationOrigin,
                entityCreationAction);

            var client = await interactorFactory
                .Clients
                .Create(clientDto)
                .Execute();

            var clientItemViewModelDto = ClientDropDownItemViewModel.CreateFrom(client);

            // The term is set to the stored name, which may differ from the typed text. The list is
            // reloaded to include the new client, also when the term is unchanged and
            // DistinctUntilChanged drops it.
            SearchTerm.Accept(client.Name);
            clientSelected.OnNext(clientItemViewModelDto);
            IsOpen = false;
            await updateClientsList(new ClientsListUpdateInfo(client.Name, clientDto.WorkspaceLocalId));
        }

        /// <summary>
        /// HasClients false means the workspace has no clients at all; an empty Clients list with
        /// HasClients true means none match the term.
        /// </summary>
        private ImmutableList<IDropDownItemViewModel> groupClients(ClientsDropDownResults results)
        {
            var clients = results.Clients;

            if (!results.HasClients)
            {
                IDropDownItemViewModel noClient = new NoEntityItemViewModel(
                    Resources.ClientsDropDownNoClientsTitle,
                    Resources.ClientsDropDownNoClientsDescription);

                return ImmutableList.Create(noClient);
            }

            if (results.Clients.IsEmpty)
            {
                IDropDownItemViewModel noClients = new NoMatchingEntitiesItemViewModel(
                    Resources.ClientsDropDownNoMatchingClientsTitle,
                    Resources.ClientsDropDownNoMatchingClientsDescription);

                return ImmutableList.Create(noClients);
            }

            // Names are ordered with the default string comparer; each item's command routes a
            // click to selectClient.
            return clients
                .OrderBy(c => c.Name)
                .Select(c => new ClientDropDownItemViewModel(c, new RelayCommand<ClientDropDownItemViewModel>(selectClient)))
                .OfType<IDropDownItemViewModel>()
                .ToImmutableList();
        }

        /// <summary>
        /// Leaves the search term untouched; SelectClient sets it after calling this.
        /// </summary>
        private void selectClient(ClientDropDownItemViewModel clientViewModel)
        {
            clientSelected.OnNext(clientViewModel);
            focusedIndex.OnNext(null);
            IsOpen = false;
        }

        /// <summary>
        /// Both flags must be true, so argument order does not change the result.
        /// </summary>
        private bool isCreateClientEnabled(bool hasPartialNameMatchOnly, bool hasCreatePermission)
            => hasPartialNameMatchOnly && hasCreatePermission;

        /// <summary>
        /// The interactor's task becomes a single-value observable for the SelectMany over
        /// workspace ids.
        /// </summary>
        private IObservable<bool> canWorkspaceCreateClients(long workspaceId) =>
            interactorFactory
                .Workspaces
                .IsFeaturePermissionAvailable(workspaceId, Feature.CreateClients)
                .Execute()
                .ToObservable();
    }
}
