/*
 * Drives a two-step welcome onboarding. The primary button moves forward and the secondary button
 * moves back or skips, and both captions follow the current step. Moving past the last step saves
 * the theme if it changed, records the user as having completed onboarding, tracks analytics and
 * fires FinishOnboarding. Moving back from the first step, or logging out, cancels instead and
 * resets the time tracking intent. Preferences and the current user are cached in subjects fed
 * while the window is active, and the finishing code reads those cached values.
 */
using System;
using System.Threading.Tasks;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Immutable;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using Weldeza.Core.Analytics;
using Weldeza.Core.Analytics.Events;
using Weldeza.Core.Desktop.UI.ViewModels.Base;
using Weldeza.Core.Interactors;
using Weldeza.Core.Sync;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Settings;
using Weldeza.Storage;
using Weldeza.Storage.Settings;
using Weldeza.Shared.Extensions.Reactive;
using Weldeza.Shared;
using Weldeza.Shared.Analytics;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Models.DTO;
using ReactiveUI.Validation.Abstractions;
using ReactiveUI.Validation.Contexts;
using Weldeza.Core.Desktop.UI.Navigation;

using Resources = Weldeza.Shared.Resources;

namespace Weldeza.Core.Desktop.UI.ViewModels
{
    public class WelcomeWindowViewModel : RoutableViewModel, ILoadableViewModel, IActivatableViewModel, IValidatableViewModel
    {
        /// <summary>
        /// Both start as null. saveSettings checks for this, but
        /// updateUsersWhoCompletedWelcomeOnboarding reads user.Value.ServerId directly, so
        /// finishing or cancelling expects a user to have arrived by then.
        /// </summary>
        private readonly BehaviorSubject<Preferences> preferences = new BehaviorSubject<Preferences>(null);
        private readonly BehaviorSubject<User> user = new BehaviorSubject<User>(null);

        private readonly RootViewModel rootViewModel;
        private readonly IInteractorFactory interactorFactory;
        private readonly IAppDataSource appDataSource;
        private readonly ILocalSettings localSettings;
        private readonly IAnalyticsService analyticsService;

        [Reactive]
        public WelcomeOnboardingStep CurrentStep { get; private set; } = WelcomeOnboardingStep.GettingToKnowTheApp;

        [Reactive]
        public string PrimaryButtonText { get; private set; }

        [Reactive]
        public string SecondaryButtonText { get; private set; }

        [Reactive]
        public UiMode Theme { get; set; }

        public ViewModelActivator Activator { get; } = new ViewModelActivator();

        public ValidationContext ValidationContext { get; } = new ValidationContext();

        /// <summary>
        /// goForward and goBack move through the enum by adding or subtracting one, and neither
        /// reads this collection.
        /// </summary>
        public ObservableCollection<WelcomeOnboardingStep> Steps { get; } = new ObservableCollection<WelcomeOnboardingStep>()
        {
            WelcomeOnboardingStep.GettingToKnowTheApp,
            WelcomeOnboardingStep.ThemeChoice
        };

        public ReactiveCommand<TimeTrackingIntent, Unit> SelectIntentCommand { get; }

        public ReactiveCommand<Unit, Unit> PrimaryButtonCommand { get; }

        public ReactiveCommand<Unit, Unit> SecondaryButtonCommand { get; }

        public Relay FinishOnboarding { get; } = new Relay();

        public IObservable<SyncProgress> SyncProgress { get; }

        public ReactiveCommand<Unit, Unit> LogOut { get; }

        public ReactiveCommand<Unit, Unit> Sync { get; }

        public WelcomeWindowViewModel(
            RootViewModel rootViewModel,
            IInteractorFactory interactorFactory,
            ISyncManager syncManager,
            IAppDataSource appDataSource,
            ILocalSettings localSettings,
            IAnalyticsService analyticsService,
            ISchedulerProvider schedulerProvider)
        : base(rootViewModel, "WelcomeWindow")
        {
            Ensure.Argument.IsNotNull(rootViewModel, nameof(rootViewModel));
            Ensure.Argument.IsNotNull(interactorFactory, nameof(interactorFactory));
            Ensure.Argument.IsNotNull(appDataSource, nameof(appDataSource));
            Ensure.Argument.IsNotNull(analyticsService, nameof(analyticsService));
            Ensure.Argument.IsNotNull(schedulerProvider, nameof(schedulerProvider));

            this.rootViewModel = rootViewModel;
            this.interactorFactory = interactorFactory;
            this.appDataSource = appDataSource;
            this.localSettings = localSettings;
            this.analyticsService = analyticsService;

            LogOut = ReactiveCommand.CreateFromTask(logOut);
            Sync = ReactiveCommand.Create(sync);

            SelectIntentCommand = ReactiveCommand.CreateFromTask<TimeTrackingIntent>(selectIntent);

            PrimaryButtonCommand = ReactiveCommand.CreateFromTask(goForward);

            SecondaryButtonCommand = ReactiveCommand.Create(goBack);

            // After the first non-empty workspace list it emits a single Synced and completes, so
            // data already on hand can end the progress stream early.
            var workspacesSynced = interactorFactory
                .Workspaces
                .ObserveChanges(true)
                .Execute()
                .Where(workspaces => workspaces.Count > 0)
                .Take(1)
                .SelectValue(Weldeza.Core.Sync.SyncProgress.Synced);
            
            // TakeUntil with a predicate passes the matching Synced value on and then completes,
            // so whichever source reports Synced first ends the stream.
            SyncProgress = syncManager.ProgressObservable
                .Merge(workspacesSynced)
                .TakeUntil(progress => progress == Weldeza.Core.Sync.SyncProgress.Synced)
                .ObserveOn(schedulerProvider.MainScheduler);
            
            // WhenAnyValue emits the current step at once, so the captions are set during
            // construction (Continue and Skip for the first step). This subscription is not tied
            // to activation.
            this.WhenAnyValue(vm => vm.CurrentStep).Subscribe(updateDependentProperties);

            this.WhenActivated(disposables =>
            {
                // Each emission replaces the cached preferences and resets Theme, so a theme
                // picked but not yet saved is overwritten whenever preferences change.
                interactorFactory.Preferences.ObserveChanges()
                    .Execute()
                    .Subscribe(initializePreferences)
                    .DisposeWith(disposables);

                interactorFactory.User.ObserveChanges().Execute().Subscribe(user.OnNext).DisposeWith(disposables);
            });
        }

        public void NavigateToMainView()
            => rootViewModel.Navigate<MainViewModel>();

        private void initializePreferences(Preferences preferences)
        {
            this.preferences.OnNext(preferences);
            // Every value other than Dark maps to Light. If stored preferences hold some third
            // mode, Theme becomes Light, saveSettings then sees a difference, and it writes Light.
            Theme = preferences.Theme == UiMode.Dark ? UiMode.Dark : UiMode.Light;
        }

        private void updateDependentProperties(WelcomeOnboardingStep step)
        {
            PrimaryButtonText = getPrimaryButtonText(step);
            SecondaryButtonText = getSecondaryButtonText(step);
        }

        private async Task selectIntent(TimeTrackingIntent intent)
        {
            // The intent is saved before advancing, so on the last step choosing an intent
            // finishes onboarding with that intent already stored.
            localSettings.TimeTrackingIntent.Save(intent);
            await goForward();
        }

        private void goBack()
        {
            // For example, on ThemeChoice this steps back to GettingToKnowTheApp. On
            // GettingToKnowTheApp, Skip cancels the whole onboarding.
            if (CurrentStep > WelcomeOnboardingStep.GettingToKnowTheApp)
            {
                CurrentStep -= 1;
            }
            else
            {
                cancelOnboarding();
            }
        }

        private async Task goForward()
        {
            if (CurrentStep < WelcomeOnboardingStep.ThemeChoice)
            {
                CurrentStep += 1;
            }
            else
            {
                await saveAndFinish();
            }
        }

        private async Task saveAndFinish()
        {
            // Settings are awaited first. If the update throws, onboarding does not finish and the
            // error surfaces through the calling command.
            await saveSettings();

            finishOnboarding(new WelcomeOnboardingFinishedEvent());
        }

        /// <summary>
        /// Order: the user is recorded, then two events are tracked, then the relay fires. The
        /// intent event reads the currently saved value, so on the cancel path it reports Unknown.
        /// </summary>
        private void finishOnboarding(IAnalyticsEvent @event)
        {
            updateUsersWhoCompletedWelcomeOnboarding();

            this.analyticsService.Track(@event);
            this.analyticsService.Track(new WelcomeOnboardingTimeTrackingIntentEvent(localSettings.TimeTrackingIntent.CurrentValue));

            FinishOnboarding.Accept();
        }

        private void cancelOnboarding()
        {
            localSettings.TimeTrackingIntent.Save(TimeTrackingIntent.Unknown);
            finishOnboarding(new WelcomeOnboardingCancelledEvent());
        }

        private void updateUsersWhoCompletedWelcomeOnboarding()
        {
            // With no server id, only the app-data update is skipped; finishOnboarding still
            // tracks events and fires the relay.
            var userApiIdOrNull = user.Value.ServerId;
            if (userApiIdOrNull.HasValue == false) return;
            // A missing key yields a null string, which is passed to the constructor as is.
            var usersServerIdsWhoCompletedWelcomeOnboardingAsString = appDataSource.Get(AppDataKey.UsersWhoCompletedOnboarding)?.Value;
            var usersServerIdsWhoCompletedWelcomeOnboarding = new UsersServerIdsWhoCompletedWelcomeOnboarding(usersServerIdsWhoCompletedWelcomeOnboardingAsString);
            usersServerIdsWhoCompletedWelcomeOnboarding.AddIfMissing(userApiIdOrNull.Value);
            var updated = usersServerIdsWhoCompletedWelcomeOnboarding.ToString();
            appDataSource.Set(AppDataKey.UsersWhoCompletedOnboarding, updated);
        }

        private async Task saveSettings()
        {
            // The field itself is never null; Value is null until preferences first arrive, and in
            // that case nothing is saved.
            var p = preferences?.Value;
            if (p == null) return;
            var updateDto = new EditPreferencesDto();
            var settingsChanges = new List<SettingsGroup>();

            // Records the settings group and applies the change only when the condition holds.
            void addIfChanged(Func<bool> condition, Action updateAction, SettingsGroup settingsGroup)
            {
                if (!condition()) return;
                settingsChanges.Add(settingsGroup);
                updateAction();
            }

            // For example, if stored preferences say Light and Theme is Dark, updateDto.Theme
            // becomes Dark and UiMode is recorded. If they are equal, the DTO keeps its default
            // fields.
            addIfChanged(() => Theme != p.Theme, () => updateDto.Theme = Theme, SettingsGroup.UiMode);

            // Runs even when nothing changed, sending the DTO as built.
            await interactorFactory.Preferences.Update(updateDto).Execute();
        }

        private string getPrimaryButtonText(WelcomeOnboardingStep step)
            => step == WelcomeOnboardingStep.ThemeChoice ? Resources.Finish : Resources.Continue;

        private string getSecondaryButtonText(WelcomeOnboardingStep step)
            => step == WelcomeOnboardingStep.ThemeChoice ? Resources.Back : Resources.Skip;

        /// <summary>
        /// The Execute result is not awaited, so the command completes as soon as the full sync is
        /// triggered.
        /// </summary>
        private void sync()
            => interactorFactory.Sync.TriggerFullSync().Execute();

        private async Task logOut()
        {
            // Cancelling first resets the intent and records completion for the user while the
            // cached user is still set.
            cancelOnboarding();

            // Navigation to login happens only after logout has completed.
            await interactorFactory.User.Logout(LogoutSource.WelcomeWindow, true).Execute();
            rootViewModel.Navigate<LoginViewModel>();
        }
    }
}
