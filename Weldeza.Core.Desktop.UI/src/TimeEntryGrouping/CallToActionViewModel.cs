/*
 * Shows a dismissible call-to-action banner driven by the shortcuts onboarding flag.
 * activeCallToAction holds the current type, with null meaning none. On activation it feeds
 * updateViewModel, which sets Type, IsVisible and Title, while the onboarding observable pushes
 * DidYouKnowYouCan once it reports true. Hide clears the banner, tells the onboarding service it
 * was closed and tracks a dismissal. OpenShortcutsPreferences tracks an acceptance and opens the
 * preferences window at its keyboard section.
 */
using JetBrains.Annotations;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Weldeza.Core.Analytics.Events;
using Weldeza.Core.Desktop.UI.ViewModels;
using Weldeza.Core.Desktop.UI.ViewModels.Base;
using Weldeza.Core.Services.Onboarding;
using Weldeza.Shared;
using Weldeza.Shared.Analytics;
using static Weldeza.Shared.Extensions.CommonFunctions;
using Resources = Weldeza.Shared.Resources;

namespace Weldeza.Core.Desktop.UI.TimeEntryGrouping
{
    public class CallToActionViewModel : ReactiveObject, IGroupViewModel, IActivatableViewModel, ILoadableViewModel
    {
        private readonly RootViewModel rootViewModel;
        private readonly ISchedulerProvider schedulerProvider;
        private readonly IOnboardingService onboardingService;
        private readonly IAnalyticsService analyticsService;

        /// <summary>
        /// Outlives each activation, so its last value is replayed to updateViewModel when the view
        /// is activated again.
        /// </summary>
        private readonly BehaviorSubject<CallToActionType?> activeCallToAction = new BehaviorSubject<CallToActionType?>(null);

        public ReactiveCommand<Unit, Unit> Hide { get; }

        public bool IsExpanded { get; set; }
        public bool IsFocused { get; set; }
        [Reactive] public bool IsVisible { get; private set; } = false;
        [Reactive] public string Title { get; private set; } = "";
        [Reactive] public CallToActionType? Type { get; private set; }
        
        [UsedImplicitly]
        public ReactiveCommand<Unit, PreferencesWindowViewModel> OpenShortcutsPreferences { get; }
        
        public ViewModelActivator Activator { get; } = new ViewModelActivator();

        public CallToActionViewModel(
            RootViewModel rootViewModel,
            ISchedulerProvider schedulerProvider,
            IOnboardingService onboardingService,
            IAnalyticsService analyticsService)
        {
            this.rootViewModel = rootViewModel;
            this.schedulerProvider = schedulerProvider;
            this.onboardingService = onboardingService;
            this.analyticsService = analyticsService;

            Hide = ReactiveCommand.Create(closeCta);
            OpenShortcutsPreferences = ReactiveCommand.Create(openShortcutsPreferences);

            this.WhenActivated(onActivated);
        }

        private void onActivated(CompositeDisposable disposable)
        {
            activeCallToAction.Subscribe(updateViewModel).DisposeWith(disposable);

            // Only true values pass, and DistinctUntilChanged after the filter lets just the first
            // of them through per activation. Repeated true reports therefore don't bring back a
            // banner the user has hidden.
            onboardingService.ShortcutsFeaturesVisibility.ShowShortcutsOnboarding
                .ObserveOn(schedulerProvider.MainScheduler)
                .Where(IsTrue)
                .DistinctUntilChanged()
                .Subscribe(_ => activeCallToAction.OnNext(CallToActionType.DidYouKnowYouCan))
                .DisposeWith(disposable);
        }

        private void updateViewModel(CallToActionType? type)
        {
            Type = type;

            IsVisible = type != null;
            
            Title = getTitle(type);
        }

        /// <summary>
        /// Null, or any type without a case here, gives an empty title.
        /// </summary>
        private string getTitle(CallToActionType? type)
            => type switch
            {
                CallToActionType.DidYouKnowYouCan => Resources.DidYouKnowYouCan,
                _ => ""
            };

        private PreferencesWindowViewModel openShortcutsPreferences()
        {
            // Needs a visible call to action, since reading Value of a null Type throws
            // InvalidOperationException.
            trackEvent(Type!.Value, true);

            var section = PreferencesWindowViewModel.Section.Keyboard;
            // The section enum is passed as an int. Opening preferences does not clear the banner.
            return rootViewModel.Load<PreferencesWindowViewModel, PreferencesWindowViewModel.Input>(
                new PreferencesWindowViewModel.Input(true, (int) section));
        }

        public bool Equals(IGroupViewModel other)
            => other is CallToActionViewModel;

        /// <summary>
        /// Type is read before closing because clearing activeCallToAction sets Type back to null.
        /// The same non-null precondition as openShortcutsPreferences applies.
        /// </summary>
        private void closeCta() => closeActiveCtaAndReportEvent(Type!.Value);

        private void closeActiveCtaAndReportEvent(CallToActionType type)
        {
            // Clearing first hides the banner before any service call below runs, so it is already
            // hidden if one of them throws.
            activeCallToAction.OnNext(null);

            if (type == CallToActionType.DidYouKnowYouCan)
                onboardingService.ShortcutsFeaturesVisibility.ReportShortcutsOnboardingClosed();

            trackEvent(type, false);
        }

        private void trackEvent(CallToActionType type, bool didUserEngage)
        {
            // Callers pass true when the preferences command accepts the call to action, and false
            // when Hide dismisses it.
            IAnalyticsEvent analyticsEvent = didUserEngage
                ? new CallToActionAcceptedEvent(type)
                : new CallToActionDismissedEvent(type);

            analyticsService.Track(analyticsEvent);
        }
    }
}
