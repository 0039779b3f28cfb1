/*
 * Exposes the user's favorites as FavoriteViewModel lists and says whether the favorites feature
 * should be shown. On activation it builds Favorites from the favorites interactor, wrapping each
 * Favorite and delivering on the main scheduler, and derives HasFavorites from it. Both stay null
 * until activation. Availability is recomputed on each workspace change: it is true when any
 * workspace grants the Favorites feature permission and the setup assistant can reveal favorites.
 * The result goes into a replay subject. AddFavorite opens the create-favorite dialog.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Weldeza.Shared.Extensions;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using ReactiveUI;
using Weldeza.Shared;
using Weldeza.Shared.Models;
using System.Collections.Immutable;
using System.Reactive.Subjects;
using Weldeza.Core.Desktop.UI.ViewModels.Base;
using System.Reactive.Disposables;
using Weldeza.Core.Desktop.UI.Navigation.DialogInteraction;
using Weldeza.Core.Exceptions;
using Weldeza.Core.Interactors;
using Weldeza.Core.Services.SetupAssistant;

namespace Weldeza.Core.Desktop.UI.ViewModels.Controls
{
    public class FavoritesViewModel : ReactiveObject, ILoadableViewModel, IActivatableViewModel
    {
        private readonly IRootViewModel rootViewModel;
        private readonly IInteractorFactory interactorFactory;
        private readonly ISetupAssistantService setupAssistantService;
        private readonly ITimeService timeService;
        private readonly ISchedulerProvider schedulerProvider;
        /// <summary>
        /// Buffer size 1 keeps only the newest value. Subscribers to AreFavoritesAvailable, even
        /// ones created in the constructor, get the latest result once it has been computed.
        /// </summary>
        private readonly ReplaySubject<bool> areFavoritesAvailable = new ReplaySubject<bool>(1);

        public IObservable<bool> AreFavoritesAvailable { get; }

        public IObservable<IImmutableList<FavoriteViewModel>> Favorites { get; private set; }

        public IObservable<bool> HasFavorites { get; private set; }

        public ReactiveCommand<Unit, Unit> AddFavorite { get; }

        public ViewModelInteraction<CreateFavoriteViewModel> CreateFavoriteDialog { get; }

        public ViewModelActivator Activator { get; } = new ViewModelActivator();

        public FavoritesViewModel(
            IRootViewModel rootViewModel,
            IInteractorFactory interactorFactory,
            ISetupAssistantService setupAssistantService,
            ITimeService timeService,
            ISchedulerProvider schedulerProvider
        )
        {
            this.rootViewModel = rootViewModel;
            this.interactorFactory = interactorFactory;
            this.setupAssistantService = setupAssistantService;
            this.timeService = timeService;
            this.schedulerProvider = schedulerProvider;

            AreFavoritesAvailable = areFavoritesAvailable.ObserveOn(schedulerProvider.MainScheduler);

            AddFavorite = ReactiveCommand.CreateFromTask(addFavorite);

            CreateFavoriteDialog = new ViewModelInteraction<CreateFavoriteViewModel>(
                () => new CreateFavoriteViewModel(rootViewModel, interactorFactory));

            this.WhenActivated(onActivated);
        }

        /// <summary>
        /// Each emission builds fresh FavoriteViewModel instances for the whole list; none are
        /// reused across emissions.
        /// </summary>
        private ImmutableList<FavoriteViewModel> getFavorites(ImmutableList<Favorite> favorites)
            => favorites
                .Select(favorite => new FavoriteViewModel(rootViewModel, interactorFactory, timeService, favorite))
                .ToImmutableList();

        private void onActivated(CompositeDisposable disposable)
        {
            // Favorites is reassigned on every activation. Share lets all current subscribers use
            // one upstream subscription.
            Favorites = interactorFactory
                .Favorites
                .ObserveFavorites()
                .Execute()
                .Select(getFavorites)
                .ObserveOn(schedulerProvider.MainScheduler)
                .Share();

            HasFavorites = Favorites
                .Select(favorites => favorites.Any())
                .Share();

            // Each workspace list is mapped to its own availability stream, and the newest one is
            // followed. Only this subscription is disposed with the activation.
            interactorFactory.Workspaces.ObserveChanges(true)
                .Execute()
                .Switch(getAreFavoritesAvailable)
                .Subscribe(areFavoritesAvailable)
                .DisposeWith(disposable);
        }

        private async Task addFavorite()
        {
            await CreateFavoriteDialog.Handle();
        }

        private IObservable<bool> getAreFavoritesAvailable(ImmutableList<Workspace> workspaces)
        {
            // Merge followed by Any emits true as soon as one workspace reports true. It emits
            // false once all checks complete without a true. An empty workspace list therefore
            // gives false.
            var byIsFeatureAvailable = workspaces
                .Select(getAreFavoritesAvailableForWorkspace)
                .Merge()
                .Any(available => available);

            // Any emits once, but CombineLatest keeps reacting to later CanRevealFavorites values.
            // Nothing is emitted until both sides have produced a value.
            return byIsFeatureAvailable.CombineLatest(
                setupAssistantService.CanRevealFavorites,
                (hasPermission, canReveal) => hasPermission && canReveal
            );
        }

        private IObservable<bool> getAreFavoritesAvailableForWorkspace(Workspace workspace)
            => interactorFactory
                .Workspaces.IsFeaturePermissionAvailable(workspace.Id, Feature.Favorites).Execute().ToObservable()
                .Catch<bool, MissingEntityException>(_ => Observable.Return(false));
    }
}
