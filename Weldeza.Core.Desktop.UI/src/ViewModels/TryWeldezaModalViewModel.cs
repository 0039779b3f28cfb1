/*
 * Drives a two-slide promotional modal: which slide is shown, which link the user opens, and the
 * analytics for each step. Slide commands switch CurrentSlide between HookSlide and DetailsSlide.
 * Link commands track the chosen link and emit a fixed URL through OpenUrl; the view, not this
 * class, opens the URL. A shown event is tracked on construction, and the details-viewed event at
 * most once per instance.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Weldeza.Core.Analytics.Events;
using Weldeza.Shared;
using Weldeza.Shared.Analytics;

namespace Weldeza.Core.Desktop.UI.ViewModels
{
    public class TryWeldezaModalViewModel : ReactiveObject
    {
        public const int HookSlide = 0;
        public const int DetailsSlide = 1;

        /// <summary>
        /// The fixed targets emitted through OpenUrl by the three link commands.
        /// </summary>
        private const string desktopDownloadUrl = "https://www.timetracker.example/focus/desktop-app/";
        private const string mobileAppUrl = "https://www.timetracker.example/focus/mobile-app/";
        private const string browserExtensionUrl = "https://chromewebstore.google.com/detail/time-tracker/EXTENSION_ID_PLACEHOLDER";

        private readonly IAnalyticsService analyticsService;
        /// <summary>
        /// Kept private and exposed only through AsObservable, so subscribers can read URLs but
        /// cannot push them.
        /// </summary>
        private readonly Subject<string> openUrl = new Subject<string>();

        /// <summary>
        /// Set on the first switch to the details slide. Later switches skip the details-viewed
        /// event.
        /// </summary>
        private bool detailsViewTracked;

        /// <summary>
        /// Starts on HookSlide. Only the Explore and Back commands change it, and the attribute
        /// raises change notifications for the view.
        /// </summary>
        [Reactive] public int CurrentSlide { get; private set; } = HookSlide;

        public IObservable<string> OpenUrl { get; }

        public ReactiveCommand<Unit, Unit> ExploreWeldeza20 { get; }
        public ReactiveCommand<Unit, Unit> Back { get; }
        public ReactiveCommand<Unit, Unit> GetDesktopApp { get; }
        public ReactiveCommand<Unit, Unit> OpenMobileAppPage { get; }
        public ReactiveCommand<Unit, Unit> OpenBrowserExtensionPage { get; }
        public ReactiveCommand<Unit, Unit> Dismiss { get; }

        public TryWeldezaModalViewModel(IAnalyticsService analyticsService)
        {
            Ensure.Argument.IsNotNull(analyticsService, nameof(analyticsService));

            this.analyticsService = analyticsService;

            OpenUrl = openUrl.AsObservable();

            ExploreWeldeza20 = ReactiveCommand.Create(goToSlideTwo);
            Back = ReactiveCommand.Create(goToSlideOne);
            GetDesktopApp = ReactiveCommand.Create(() => open(Weldeza20NudgeLink.HookDesktopApp, desktopDownloadUrl));
            OpenMobileAppPage = ReactiveCommand.Create(() => open(Weldeza20NudgeLink.DetailsMobileApp, mobileAppUrl));
            OpenBrowserExtensionPage = ReactiveCommand.Create(() => open(Weldeza20NudgeLink.DetailsBrowserExtension, browserExtensionUrl));
            Dismiss = ReactiveCommand.Create(dismiss);

            // Tracked in the constructor, so once per instance rather than each time the modal is
            // displayed.
            analyticsService.Track(new Weldeza20NudgeShownEvent(Platform: "windows"));
        }

        private void goToSlideTwo()
        {
            CurrentSlide = DetailsSlide;

            // Going Explore, Back, Explore sets the slide twice but tracks the details event only
            // once.
            if (detailsViewTracked) return;
            detailsViewTracked = true;

            analyticsService.Track(new Weldeza20NudgeDetailsViewedEvent(Platform: "windows"));
        }

        private void goToSlideOne() => CurrentSlide = HookSlide;

        private void open(Weldeza20NudgeLink link, string url)
        {
            // The link is tracked before the URL is emitted.
            analyticsService.Track(new Weldeza20NudgeLinkOpenedEvent(link, Platform: "windows"));
            openUrl.OnNext(url);
        }

        /// <summary>
        /// Records the slide index (0 or 1) the user dismissed from. It neither closes the modal
        /// nor resets CurrentSlide.
        /// </summary>
        private void dismiss() =>
            analyticsService.Track(new Weldeza20NudgeDismissedEvent(CurrentSlide, Platform: "windows"));
    }
}
