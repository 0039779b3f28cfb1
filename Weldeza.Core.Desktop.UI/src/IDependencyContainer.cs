/*
 * Gives the desktop UI layer one place to read the services, settings and identifiers it depends
 * on. Every member is a getter with no setter, so code that holds an IDependencyContainer can read
 * these services but cannot replace them through this interface. Most members are service
 * interfaces from the core, storage, networking and shared layers, plus UI services such as
 * updates, autotracking and Win32 focus handling.
 */
using System.IO.Abstractions;
using Weldeza.Core.Desktop.UI.Services.AppUpdate;
using Weldeza.Core.Desktop.UI.Services.Autotracking;
using Weldeza.Core.Desktop.UI.Services.Win32;
using Weldeza.Core.Interactors;
using Weldeza.Core.Login;
using Weldeza.Core.Services;
using Weldeza.Core.Services.AbTesting;
using Weldeza.Core.Services.ExternalCalendar;
using Weldeza.Core.Services.Onboarding;
using Weldeza.Core.Services.SetupAssistant;
using Weldeza.Core.Services.TimelineActivity;
using Weldeza.Core.Sync;
using Weldeza.Networking;
using Weldeza.Shared;
using Weldeza.Shared.Analytics;
using Weldeza.Shared.Logging;
using Weldeza.Shared.Models.Services;
using Weldeza.Storage;
using Weldeza.Storage.Settings;

namespace Weldeza.Core.Desktop.UI
{
    public interface IDependencyContainer
    {
        IUserAccessManager UserAccessManager { get; }
        ApiEnvironment ApiEnvironment { get; }
        ISyncManager SyncManager { get; }
        IInteractorFactory InteractorFactory { get; }
        IApiFactory ApiFactory { get; }
        ISchedulerProvider SchedulerProvider { get; }
        IAccessRestrictionStorage AccessRestrictionStorage { get; }
        IAnalyticsService AnalyticsService { get; }
        ITimeService TimeService { get; }
        IPlatformInfo PlatformInfo { get; }
        ISyncErrorHandlingService SyncErrorHandlingService { get; }
        IErrorHandlingService ErrorHandlingService { get; }
        IExternalCalendarErrorHandlingService ExternalCalendarErrorHandlingService { get; }
        /// <summary>
        /// Update checks run through this service. Its UpdateStatus stream reports
        /// UpdateCheckStatus values rather than the DownloadStatus enum declared beside it.
        /// </summary>
        IUpdateService UpdateService { get; }
        IDataChangeNotificationService DataChangeNotificationsService { get; }
        IReminderService ReminderService { get; }
        IAppDataSource AppDataSource { get; }
        ITimelineRecordingService TimelineRecordingService { get; }
        ILocalSettings LocalSettings { get; }
        ILoginAnalyticsWithStorage LoginAnalytics { get; }
        IShutdownDetectionService ShutdownDetectionService { get; }
        IHotKeyService HotKeyService { get; }
        IAutotrackingService AutotrackingService { get; }
        /// <summary>
        /// Creates and clones autotracking rule view models. Its edit command must be cached
        /// through CacheEditCommand before the created view models can use it.
        /// </summary>
        IAutotrackingRuleViewModelFactory AutotrackingRuleViewModelFactory { get; }
        IUnauthenticatedWeldezaApiProvider UnauthenticatedWeldezaApiProvider { get; }
        IPomodoroTimerService PomodoroTimerService { get; }
        INewsService NewsService { get; }
        IOnboardingService OnboardingService { get; }
        /// <summary>
        /// Its only member, NavigateToOnboardingOrProceed, returns a Task, so callers should await
        /// it to know when navigation has happened.
        /// </summary>
        IOnboardingNavigation OnboardingNavigation { get; }
        IFileSystem FileSystem { get; }
        IDesktopShortcutsService DesktopShortcutsService { get; }
        ITimeEntrySuggestionsService TimeEntrySuggestionsService { get; }
        IPathProvider PathProvider { get; }
        ILog Log { get; }
        IIdleDetectionService IdleDetectionService { get; }
        IAbTestingService AbTestingService { get; }
        IDataProtectionService DataProtectionService { get; }
        ISoundPlayerService SoundPlayerService { get; }
        ITimelineGroupingService TimelineGroupingService { get; }
        ISetupAssistantService SetupAssistantService { get; }
        IFocusPresenceService FocusPresenceService { get; }
        IFocusWorkspaceService FocusWorkspaceService { get; }
        /// <summary>
        /// Both members answer with a bool, so callers can check IsAppInstalled before TryOpenApp
        /// and handle a false result from either.
        /// </summary>
        IFocusAppService FocusAppService { get; }
        ILaunchOnStartupService LaunchOnStartupService { get; }
        /// <summary>
        /// A plain string, unlike the service members above.
        /// </summary>
        string InstallationId { get; }
    }
}
