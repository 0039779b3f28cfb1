/*
 * Shows a screen for a user with no workspace. At construction it asks focusWorkspaceService
 * whether the user has a Focus workspace, and publishes the answer through focusCheckSubject,
 * which drives three mutually exclusive boolean observables. Refresh forces a full sync and then
 * re-reads workspaces. If any workspace exists it navigates to MainViewModel; otherwise it raises
 * RefreshFoundNothing and repeats the Focus check. OpenFocus launches the Focus app or falls back
 * to its download page, and LogOut logs out and then navigates to login.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using ReactiveUI;
using Weldeza.Core.Analytics;
using Weldeza.Core.Analytics.Events;
using Weldeza.Core.Desktop.UI.Navigation;
using Weldeza.Core.Desktop.UI.Services.Win32;
using Weldeza.Core.Desktop.UI.ViewModels.Base;
using Weldeza.Core.Interactors;
using Weldeza.Core.Services;
using Weldeza.Core.Sync;
using Weldeza.Shared;
using Weldeza.Shared.Analytics;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Models.Sync;

namespace Weldeza.Core.Desktop.UI.ViewModels
{
    public class NoWorkspaceViewModel : RoutableViewModel
    {
        private const string focusDownloadUrl = "https://downloads.example/focus-desktop-app/";

        /// <summary>
        /// Each state maps to exactly one of IsCheckPending, HasFocusWorkspace and
        /// ShowRefreshBranch, so only one of those observables is true at a time.
        /// </summary>
        private enum FocusCheck
        {
            Pending,
            WrongApp,
            RefreshBranch
        }

        public IObservable<bool> IsCheckPending { get; }
        public IObservable<bool> HasFocusWorkspace { get; }
        public IObservable<bool> ShowRefreshBranch { get; }
        public IObservable<bool> RefreshFoundNothing { get; }
        public IObservable<bool> IsFocusAppInstalled { get; }

        public ReactiveCommand<Unit, Unit> Refresh { get; }
        public ReactiveCommand<Unit, Unit> OpenFocus { get; }
        public ReactiveCommand<Unit, Unit> LogOut { get; }

        private readonly ISyncManager syncManager;
        private readonly IInteractorFactory interactorFactory;
        private readonly IFocusWorkspaceService focusWorkspaceService;
        private readonly IFocusAppService focusAppService;

        /// <summary>
        /// Starts at Pending, so IsCheckPending emits true to subscribers before the first check
        /// completes.
        /// </summary>
        private readonly BehaviorSubject<FocusCheck> focusCheckSubject
            = new BehaviorSubject<FocusCheck>(FocusCheck.Pending);

        private readonly BehaviorSubject<bool> refreshFoundNothingSubject
            = new BehaviorSubject<bool>(false);

        /// <summary>
        /// Assigning a new subscription disposes the previous one, so a check started by a later
        /// refresh replaces any check still running.
        /// </summary>
        private readonly SerialDisposable focusCheckSubscription = new SerialDisposable();

        public NoWorkspaceViewModel(
            IRootViewModel rootViewModel,
            ISyncManager syncManager,
            IInteractorFactory interactorFactory,
            IAnalyticsService analyticsService,
            IFocusWorkspaceService focusWorkspaceService,
            IFocusAppService focusAppService)
            : base(rootViewModel, "NoWorkspace")
        {
            Ensure.Argument.IsNotNull(syncManager, nameof(syncManager));
            Ensure.Argument.IsNotNull(interactorFactory, nameof(interactorFactory));
            Ensure.Argument.IsNotNull(analyticsService, nameof(analyticsService));
            Ensure.Argument.IsNotNull(focusWorkspaceService, nameof(focusWorkspaceService));
            Ensure.Argument.IsNotNull(focusAppService, nameof(focusAppService));

            this.syncManager = syncManager;
            this.interactorFactory = interactorFactory;
            this.focusWorkspaceService = focusWorkspaceService;
            this.focusAppService = focusAppService;

            analyticsService.Track(new ScreenVisitedEvent(AppScreen.NoWorkspace));

            IsCheckPending = focusCheckSubject
                .Select(check => check == FocusCheck.Pending)
                .AsObservable();

            HasFocusWorkspace = focusCheckSubject
                .Select(check => check == FocusCheck.WrongApp)
                .AsObservable();

            ShowRefreshBranch = focusCheckSubject
                .Select(check => check == FocusCheck.RefreshBranch)
                .AsObservable();

            RefreshFoundNothing = refreshFoundNothingSubject
                .AsObservable();

            // Defer calls IsAppInstalled on each subscription rather than once in the constructor,
            // so the value reflects the app's state when the view binds.
            IsFocusAppInstalled = Observable.Defer(() => Observable.Return(focusAppService.IsAppInstalled()));

            Refresh = ReactiveCommand.CreateFromTask(refresh);
            OpenFocus = ReactiveCommand.Create(openFocus);
            LogOut = ReactiveCommand.CreateFromTask(logOut);

            checkForFocusWorkspace();
        }

        private void checkForFocusWorkspace()
        {
            // A result of true gives WrongApp. False, null or a failed task all give
            // RefreshBranch. The state is not reset to Pending here, so a repeated check keeps the
            // last shown state until its result arrives.
            focusCheckSubscription.Disposable = focusWorkspaceService.HasFocusWorkspace()
                .ToObservable()
                .Subscribe(
                    hasFocus => focusCheckSubject.OnNext(hasFocus == true ? FocusCheck.WrongApp : FocusCheck.RefreshBranch),
                    _ => focusCheckSubject.OnNext(FocusCheck.RefreshBranch));
        }

        private void openFocus()
        {
            // The download page opens only when TryOpenApp reports that it could not launch the
            // app.
            if (focusAppService.TryOpenApp()) return;
            Browser.OpenUrl(focusDownloadUrl);
        }

        private async Task refresh()
        {
            // Clears any earlier "found nothing" result so it is hidden while this refresh runs.
            refreshFoundNothingSubject.OnNext(false);
            // Waits for the forced sync to end (Sleep), so the workspace query below reads data
            // from this sync.
            await syncManager.ForceFullSync(SyncRequestOrigin.Manual)
                .Where(state => state == SyncState.Sleep)
                .GetAwaiter();

            var workspaces = await interactorFactory.Workspaces.Get(true).Execute();
            // An empty result after a completed sync means the user still has no workspace. The
            // Focus check is re-run because the answer may have changed since construction.
            if (workspaces.IsEmpty)
            {
                refreshFoundNothingSubject.OnNext(true);
                checkForFocusWorkspace();
                return;
            }

            await RootViewModel.Navigate<MainViewModel>();
        }

        private async Task logOut()
        {
            // Navigation waits for logout to finish, so the login screen never appears while the
            // session is still active.
            await interactorFactory.User.Logout(LogoutSource.NoWorkspaceView, false).Execute();
            await RootViewModel.Navigate<LoginViewModel>();
        }
    }
}
