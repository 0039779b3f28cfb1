/*
 * Runs a Pomodoro cycle of focus and break sessions and keeps time entries in step with it. The
 * current state is held in one subject, and each change fans out through reactive pipelines: one
 * restarts or stops the countdown timer, one recomputes the progress percentage, one plays or
 * stops the focus sound, and one stops the running time entry and starts the next, one change at a
 * time. Public methods only publish a new state, after an optional confirmation, while timer
 * callbacks move the cycle on by themselves. Settings come from observed preferences, and the
 * newest focus entry is tracked so that a later focus can continue it.
 */
using System;
using Weldeza.Core.Analytics;
using Weldeza.Core.Extensions;
using Weldeza.Core.Interactors;
using Weldeza.Shared;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Extensions.Reactive;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.DTO;
using Weldeza.Shared.Models.Extensions;
using Weldeza.Shared.Models.Pomodoro;
using Weldeza.Storage.Queries;
using Weldeza.Shared.Models.Analytics;
using Weldeza.Storage.Settings;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Timers;
using static Weldeza.Shared.PomodoroBreakTimeEntrySettings;
using System.IO.Abstractions;
using Timer = System.Timers.Timer;

namespace Weldeza.Core.Services
{
    public partial class PomodoroTimerService : IPomodoroTimerService, IDisposable
    {
        public IObservable<PomodoroState> CurrentState { get; }

        public IObservable<TimeSpan> ProgressTime { get; }

        public IObservable<double> ProgressPercentage { get; }

        public IObservable<bool> IsRunning { get; }

        public BehaviorRelay<bool> IsVisible { get; }

        public IObservable<PomodoroNotificationMessage> Notification { get; }

        public IObservable<Unit> ForceCloseNotification { get; }

        /// <summary>
        /// Starts at FocusIdle, and as a BehaviorSubject it replays that to each new subscriber, so
        /// the constructor's updateState subscription runs once at once and stops any timer.
        /// </summary>
        private readonly BehaviorSubject<PomodoroState> currentState = new BehaviorSubject<PomodoroState>(PomodoroState.FocusIdle);
        /// <summary>
        /// Holds display, elapsed and remaining time together, so the percentage pipeline can read
        /// elapsed time while the UI shows the display value.
        /// </summary>
        private readonly BehaviorSubject<PomodoroProgressTime> progressTime = new BehaviorSubject<PomodoroProgressTime>(PomodoroProgressTime.Default);
        /// <summary>
        /// Starts at 100 because idle states report a full ring.
        /// </summary>
        private readonly BehaviorSubject<double> progressPercentage = new BehaviorSubject<double>(100);
        private readonly BehaviorSubject<bool> isCountdown = new BehaviorSubject<bool>(false);
        private readonly BehaviorSubject<PomodoroSettings> settings = new BehaviorSubject<PomodoroSettings>(PomodoroSettings.Default);
        private readonly Subject<PomodoroNotificationMessage> notification = new Subject<PomodoroNotificationMessage>();
        /// <summary>
        /// The newest time entry that is a Pomodoro focus, or null when there is none, fed by the
        /// time-entries pipeline in the constructor.
        /// </summary>
        private readonly BehaviorSubject<TimeEntry> lastFocusTimeEntry = new BehaviorSubject<TimeEntry>(null);
        private readonly Subject<Unit> forceCloseNotification = new Subject<Unit>();
        /// <summary>
        /// Set just before a focus starts, and used and cleared by startOrContinueFocusTimeEntry,
        /// so that focus continues this entry instead of starting a blank one.
        /// </summary>
        private ContinuePomodoroTimeEntryDto timeEntryToContinue = null;
        /// <summary>
        /// Non-null only between ResumeSession and the next state change, which it tells
        /// updateTimeEntryForState to let pass without touching time entries.
        /// </summary>
        private TimeEntry resumeTimerForTimeEntry = null;

        private readonly CompositeDisposable disposable = new CompositeDisposable();
        private IDisposable timerSubscription;

        /// <summary>
        /// Values are functions, so a sound's bytes are fetched from resources only when
        /// getSoundUri has to write that file.
        /// </summary>
        private readonly Dictionary<string, Func<byte[]>> soundMapping = new Dictionary<string, Func<byte[]>>
        {
            { Resources.Ticking, () => Resources.TickingSound },
            { Resources.RainOnTrees, () => Resources.RainOnTreesSound },
            { Resources.Sea, () => Resources.SeaSound },
            { Resources.Jungle, () => Resources.JungleSound },
            { Resources.Stream, () => Resources.StreamSound },
            { Resources.BrownNoise, () => Resources.BrownNoiseSound }
        };

        private readonly IInteractorFactory interactorFactory;
        private readonly IDatabaseQueryFactory databaseQueryFactory;
        private readonly ILocalSettings localSettings;
        private readonly ITimeService timeService;
        private readonly IPathProvider pathProvider;
        private readonly ISoundPlayerService soundPlayerService;
        private readonly IFileSystem fileSystem;
        /// <summary>
        /// UI callbacks supplied by the host: starting a time entry and three dialogs whose null
        /// result counts as "not confirmed".
        /// </summary>
        private readonly Func<Task> startTimeEntry;
        private readonly Func<Task<bool?>> startNewTimeEntryConfirmation;
        private readonly Func<string, string, Task<bool?>> stopSessionConfirmation;
        private readonly Func<Task> showDisabledFeaturesDisclaimer;

        public PomodoroTimerService(
            IInteractorFactory interactorFactory,
            IDatabaseQueryFactory databaseQueryFactory,
            ILocalSettings localSettings,
            ITimeService timeService,
            IPathProvider pathProvider,
            ISoundPlayerService soundPlayerService,
            IFileSystem fileSystem,
            ISchedulerProvider schedulerProvider,
            Func<Task> startTimeEntry,
            Func<Task<bool?>> startNewTimeEntryConfirmation,
            Func<string, string, Task<bool?>> stopSessionConfirmation,
            Func<Task> showDisabledFeaturesDisclaimer)
        {
            this.databaseQueryFactory = databaseQueryFactory;
            this.localSettings = localSettings;
            this.interactorFactory = interactorFactory;
            this.timeService = timeService;
            this.pathProvider = pathProvider;
            this.soundPlayerService = soundPlayerService;
            this.fileSystem = fileSystem;
            this.startTimeEntry = startTimeEntry;
            this.startNewTimeEntryConfirmation = startNewTimeEntryConfirmation;
            this.stopSessionConfirmation = stopSessionConfirmation;
            this.showDisabledFeaturesDisclaimer = showDisabledFeaturesDisclaimer;

            // Outside code sees read-only views of the subjects, so state can change only through
            // this class's methods.
            CurrentState = currentState.AsObservable();

            ProgressTime = progressTime.Select(p => p.ProgressTime);
            ProgressPercentage = progressPercentage.AsObservable();
            Notification = notification.AsObservable();
            ForceCloseNotification = forceCloseNotification.AsObservable();

            // Every preferences change replaces the settings snapshot, which later reads through
            // settings.Value use.
            interactorFactory.Preferences
                .ObserveChanges()
                .Execute()
                .Select(preferences => preferences.PomodoroSettings)
                .Subscribe(settings);

            IsRunning = CurrentState.Select(state =>
            {
                switch (state)
                {
                    case PomodoroState.Focus:
                    case PomodoroState.Break:
                        return true;
                    default:
                        return false;
                }
            });

            IsVisible = new BehaviorRelay<bool>(false);

            CurrentState.Subscribe(updateState).DisposedBy(disposable);

            // Percentage is recomputed when the elapsed time or the state changes, using the state
            // current at that moment.
            progressTime
                .Select(p => p.ElapsedTime)
                .CombineLatest(CurrentState, getProgressPercentage)
                .Subscribe(progressPercentage)
                .DisposedBy(disposable);

            settings
                .Select(s => s.CountdownTimer)
                .Subscribe(isCountdown)
                .DisposedBy(disposable);

            // Each old/new state pair becomes a deferred async job, and Concat runs them strictly
            // in order, so stopping one entry and starting the next never overlap between quick
            // state changes.
            CurrentState
                .ObserveUpdates()
                .Select(update => Observable.FromAsync(() => updateTimeEntryForState(update.Old, update.New)))
                .Concat()
                .Subscribe()
                .DisposedBy(disposable);

            // DistinctUntilChanged drops repeated (enabled, sound, state) triples, so an unrelated
            // settings change does not restart a looping sound, and playback is sent to the main
            // scheduler.
            settings.Select(s => s.SoundsEnabled)
                .CombineLatest(settings.Select(s => s.FocusSoundName), CurrentState)
                .DistinctUntilChanged()
                .ObserveOn(schedulerProvider.MainScheduler)
                .Subscribe(playOrStopSounds)
                .DisposedBy(disposable);

            interactorFactory.TimeEntries
                .ObserveAllTimeEntriesVisibleToUser(includeContext: true)
                .Execute()
                .Select(getLastFocusTimeEntry)
                .Subscribe(lastFocusTimeEntry)
                .DisposedBy(disposable);

            // A countdown setting change resets the shown time only while no session runs; a
            // running timer keeps its current display mode.
            isCountdown.WhereLatestFrom(IsRunning, CommonFunctions.IsFalse)
                .Subscribe(resetProgressTime)
                .DisposedBy(disposable);

            // Not awaited, so construction finishes before the running entry has been looked up.
            ResumeSession();
        }

        /// <summary>
        /// With no argument, the running entry is looked up, and the method returns unless that
        /// entry is a Pomodoro entry. The given or found entry is stored first, so the state change
        /// below keeps the existing entry running instead of stopping it and creating a new one.
        /// </summary>
        public async Task ResumeSession(TimeEntry timeEntry = null)
        {
            if (timeEntry == null)
            {
                timeEntry = await databaseQueryFactory.TimeEntries.GetRunningTimeEntry(includeContext: true).Execute();
                if (!timeEntry.IsPomodoroTimeEntry()) return;
            }

            resumeTimerForTimeEntry = timeEntry;

            if (timeEntry.IsPomodoroFocus())
                StartFocus();
            else
                StartBreak();
        }

        public void StartFocus()
            => currentState.OnNext(PomodoroState.Focus);

        /// <summary>
        /// Declining or dismissing the dialog leaves the focus running; only a true result moves
        /// on.
        /// </summary>
        public async Task StopFocusOrStartBreak()
        {
            var isConfirmed = await stopSessionConfirmation(Resources.FinishEarlierTitle, Resources.FinishEarlierMessage);
            if (isConfirmed != true) return;

            stopFocusOrStartBreak();
        }

        /// <summary>
        /// AutoStartBreak picks between going straight into Break and waiting in BreakIdle. The
        /// end-of-session notification is shown only when the timer ended the session, not when the
        /// user skipped it.
        /// </summary>
        private void stopFocusOrStartBreak(bool stoppedFromTimer = false)
        {
            var nextState = settings.Value.AutoStartBreak ? PomodoroState.Break : PomodoroState.BreakIdle;
            currentState.OnNext(nextState);

            if (settings.Value.ShowNotifications && stoppedFromTimer)
                showSessionEndNotification(PomodoroState.Focus);
        }


        public void StartBreak()
            => currentState.OnNext(PomodoroState.Break);

        /// <summary>
        /// Same confirmation gate as StopFocusOrStartBreak, with the skip-break wording.
        /// </summary>
        public async Task StopBreakOrStartFocus()
        {
            var isConfirmed = await stopSessionConfirmation(Resources.SkippingTheBreakTitle, Resources.SkippingTheBreakMessage);
            if (isConfirmed != true) return;

            stopBreakOrStartFocus();
        }

        private void stopBreakOrStartFocus(bool stoppedFromTimer = false)
        {
            var nextState = settings.Value.AutoStartFocus ? PomodoroState.Focus : PomodoroState.FocusIdle;
            // Runs before the state is published, because publishing Focus leads to
            // startOrContinueFocusTimeEntry, which reads timeEntryToContinue.
            setPossibleTimeEntryToContinue(nextState);
            currentState.OnNext(nextState);

            if (settings.Value.ShowNotifications && stoppedFromTimer)
                showSessionEndNotification(PomodoroState.Break);
        }

        /// <summary>
        /// Only a move into Focus with a known last focus entry sets the value; in every other case
        /// an earlier value stays as it was.
        /// </summary>
        private void setPossibleTimeEntryToContinue(PomodoroState nextState)
        {
            if (nextState == PomodoroState.Focus && lastFocusTimeEntry.Value is not null)
            {
                timeEntryToContinue = ContinuePomodoroTimeEntryDto.From(lastFocusTimeEntry.Value, ContinueTimeEntryMode.LastPomodoroFocusContinued);
            }
        }

        /// <summary>
        /// In FocusIdle or BreakIdle nothing matches, so the call does nothing.
        /// </summary>
        public async Task SkipRunningSession()
        {
            switch (currentState.Value)
            {
                case PomodoroState.Focus:
                    await StopFocusOrStartBreak();
                    break;

                case PomodoroState.Break:
                    await StopBreakOrStartFocus();
                    break;
            }
        }

        /// <summary>
        /// Returns false only when confirmation was asked for and not given. Asking for
        /// confirmation in an idle state throws, while askForConfirmation false resets any state to
        /// FocusIdle.
        /// </summary>
        public async Task<bool> StopSession(bool askForConfirmation = true)
        {
            if (askForConfirmation)
            {
                var (title, message) = currentState.Value switch
                {
                    PomodoroState.Focus => (Resources.FinishEarlierTitle, Resources.FinishEarlierMessage),
                    PomodoroState.Break => (Resources.SkippingTheBreakTitle, Resources.SkippingTheBreakMessage),
                    _ => throw new InvalidOperationException($"Encountered an unsupported Pomodoro state: {currentState.Value}")
                };

                var isConfirmed = await stopSessionConfirmation(title, message);
                if (isConfirmed != true) return false;
            }

            currentState.OnNext(PomodoroState.FocusIdle);

            return true;
        }

        /// <summary>
        /// Every state change first tells the UI to close any open notification, then starts a
        /// timer for the new interval or stops the timer in idle states. Each end method is handed
        /// to startTimer with its interval.
        /// </summary>
        private void updateState(PomodoroState state)
        {
            forceCloseNotification.OnNext(Unit.Default);

            switch (state)
            {
                case PomodoroState.Focus:
                    var focusInterval = TimeSpan.FromMinutes(settings.Value.FocusIntervalInMinutes);
                    startTimer(focusInterval, stopFocusOrStartBreak);
                    break;

                case PomodoroState.Break:
                    var breakInterval = TimeSpan.FromMinutes(settings.Value.BreakIntervalInMinutes);
                    startTimer(breakInterval, stopBreakOrStartFocus);
                    break;

                default:
                    stopTimer();
                    break;
            }
        }

        /// <summary>
        /// Example: a 25-minute session started at 10:00 and read at 10:05 gives elapsed 5 min and
        /// remaining 20 min, and the display shows 20 min in countdown mode or 5 min otherwise.
        /// </summary>
        private static PomodoroProgressTime getProgressTime(TimeSpan duration, DateTimeOffset startTime, DateTimeOffset currentTime, bool isCountdown)
        {
            var elapsedTime = currentTime - startTime;
            var remainingTime = duration - (currentTime - startTime);
            var displayTime = isCountdown ? remainingTime : elapsedTime;

            return new PomodoroProgressTime(displayTime, elapsedTime, remainingTime);
        }

        /// <summary>
        /// Stopping also resets the shown time so an idle screen does not keep the last reading.
        /// </summary>
        private void stopTimer()
        {
            timerSubscription?.Dispose();
            resetProgressTime(isCountdown.Value);
        }

        /// <summary>
        /// Count-up mode shows the default value; countdown mode shows the full interval of the
        /// current phase, e.g. 25:00 while in FocusIdle with a 25-minute focus.
        /// </summary>
        private void resetProgressTime(bool isCountdown)
        {
            if (!isCountdown)
            {
                progressTime.OnNext(PomodoroProgressTime.Default);
                return;
            }

            var duration = currentState.Value switch
            {
                PomodoroState.FocusIdle or PomodoroState.Focus => TimeSpan.FromMinutes(settings.Value.FocusIntervalInMinutes),
                PomodoroState.BreakIdle or PomodoroState.Break => TimeSpan.FromMinutes(settings.Value.BreakIntervalInMinutes),
                _ => throw new InvalidOperationException($"Unsupported Pomodoro state: {currentState.Value}")
            };

            var newValue = PomodoroProgressTime.Default with { ProgressTime = duration };

            progressTime.OnNext(newValue);
        }

        /// <summary>
        /// Counts down from 100 to 0 as time passes. Example: a 25-minute focus after 5 minutes
        /// gives (25 − 5) / 25 = 0.8, so 80; after 30 minutes the value would be −0.2, and Math.Max
        /// clamps it to 0.
        /// </summary>
        private double getProgressPercentage(TimeSpan elapsedTime, PomodoroState state)
        {
            if (state is PomodoroState.FocusIdle or PomodoroState.BreakIdle) return 100;

            var interval = state switch
            {
                PomodoroState.Focus => settings.Value.FocusIntervalInMinutes,
                PomodoroState.Break => settings.Value.BreakIntervalInMinutes,
                _ => throw new InvalidOperationException($"Encountered an unsupported Pomodoro state: {state}")
            };

            var elapsedMinutes = elapsedTime.TotalMinutes;
            var percentage = Math.Max((interval - elapsedMinutes) / interval, 0);

            return percentage * 100;
        }

        /// <summary>
        /// Apart from the resume case, the running entry is always stopped first. After that, moves
        /// into Focus start or continue a focus entry, moves from BreakIdle or Focus into Break may
        /// add a break entry, and every other move, such as into an idle state, only stops.
        /// </summary>
        private async Task updateTimeEntryForState(PomodoroState prevState, PomodoroState currState)
        {
            if (resumeTimerForTimeEntry is not null)
            {
                // When resuming the time entry, the state change should not result in creating a new one.
                resumeTimerForTimeEntry = null;
                return;
            }

            await stopTimeEntry();

            switch ((prevState, currState))
            {
                case (PomodoroState.FocusIdle, PomodoroState.Focus):
                case (PomodoroState.BreakIdle, PomodoroState.Focus):
                case (PomodoroState.Break, PomodoroState.Focus):
                case (PomodoroState.Focus, PomodoroState.Focus):
                    await startOrContinueFocusTimeEntry();
                    break;

                case (PomodoroState.BreakIdle, PomodoroState.Break):
                case (PomodoroState.Focus, PomodoroState.Break):
                    await startBreakTimeEntryIfNeeded();
                    break;
            }
        }

        /// <summary>
        /// The continue DTO is cleared only after ContinuePomodoro has finished, so if that call
        /// throws the value is still set for the next focus.
        /// </summary>
        private async Task startOrContinueFocusTimeEntry()
        {
            if (timeEntryToContinue is not null)
            {
                await interactorFactory.TimeEntries.ContinuePomodoro(timeEntryToContinue).Execute();
                this.timeEntryToContinue = null;
            }
            else
                await startTimeEntryAndApplyContext();
        }

        /// <summary>
        /// The injected callback starts the entry, then the running entry is read back and marked
        /// as a focus session; if nothing is running afterwards, no context is applied.
        /// </summary>
        private async Task startTimeEntryAndApplyContext()
        {
            await startTimeEntry();

            var runningTimeEntry = await databaseQueryFactory.TimeEntries.GetRunningTimeEntry(includeContext: false).Execute();
            if (runningTimeEntry is null) return;

            var context = new PomodoroContext(PomodoroSessionType.Focus);
            await databaseQueryFactory.TimeEntries.ApplyTimeEntryContext(runningTimeEntry.Id, context).Execute();
        }

        /// <summary>
        /// Runs only when breaks are tracked. The break goes to the default workspace with a break
        /// tag that is looked up by name or created, starts now, and carries the break context so
        /// it is recognised as a Pomodoro break later.
        /// </summary>
        private async Task startBreakTimeEntryIfNeeded()
        {
            if (!settings.Value.TrackBreaksAsTimeEntries) return;

            var workspace = await getDefaultWorkspace();
            var breakTagId = await getBreakTagId(workspace.Id);

            var breakTimeEntry = CreateTimeEntryDto.From(
                workspace.Id,
                PomodoroBreakTimeEntrySettings.Description,
                timeService.CurrentDateTime,
                false,
                null,
                null,
                new[] { breakTagId },
                null,
                null,
                new PomodoroContext(PomodoroSessionType.Break)
            );

            await interactorFactory.TimeEntries.Create(breakTimeEntry, TimeEntryStartOrigin.PomodoroService, skipDefaultProjectCheck: true).Execute();
        }

        /// <summary>
        /// The stopped entry is read with its context, because getSessionDuration needs its session
        /// type to choose the expected interval.
        /// </summary>
        private async Task stopTimeEntry()
        {
            var stoppedTimeEntry = await interactorFactory.TimeEntries.StopRunningTimeEntry(TimeEntryStopOrigin.Pomodoro, includeContext: true).Execute();

            await updateTimeEntryDurationToExpectedIntervalIfNeeded(stoppedTimeEntry);
        }

        /// <summary>
        /// When no entry was running, the stop returns null and nothing is updated. Otherwise the
        /// duration is rewritten and forced to sync even when it equals the real one.
        /// </summary>
        private async Task updateTimeEntryDurationToExpectedIntervalIfNeeded(TimeEntry timeEntry)
        {
            if (timeEntry is null) return;

            var duration = getSessionDuration(timeEntry);
            var timeEntryToUpdate = timeEntry.ToUpdateTimeEntryDtoWithDuration(duration);

            await interactorFactory.TimeEntries.Update(timeEntryToUpdate, TimeEntryChangeOrigin.Pomodoro, TimeEntryChangeElement.Duration, TimeEntryMode.Stopped, forceSync: true).Execute();
        }

        private TimeSpan getSessionDuration(TimeEntry timeEntry)
        {
            // Entries that are not Pomodoro sessions get an expected interval of zero in
            // getSessionInterval, so they always keep their real duration.
            if (timeEntry == null) return TimeSpan.Zero;

            var sessionType = timeEntry.SessionType();
            var expectedSessionDuration = getSessionInterval(sessionType);
            // Example with a 25-minute focus: a real 24 min 59.5 s gives a difference of −0.5 s,
            // which is within the one-second tolerance and becomes exactly 25:00; 30 minutes also
            // becomes 25:00 because overruns are cut back; 20 minutes stays 20 because the session
            // ended early.
            var realSessionDuration = timeService.CurrentDateTime - timeEntry.Start;
            var isInAcceptableRange = expectedSessionDuration > TimeSpan.Zero
                && (realSessionDuration - expectedSessionDuration).TotalSeconds >= -1.0;

            return isInAcceptableRange ? expectedSessionDuration : realSessionDuration;
        }

        private TimeSpan getSessionInterval(PomodoroSessionType? type)
            => type switch
            {
                PomodoroSessionType.Focus => TimeSpan.FromMinutes(settings.Value.FocusIntervalInMinutes),
                PomodoroSessionType.Break => TimeSpan.FromMinutes(settings.Value.BreakIntervalInMinutes),
                _ => TimeSpan.Zero
            };

        private async Task<Workspace> getDefaultWorkspace()
            => await interactorFactory.Workspaces.GetDefault().Execute();

        private async Task<long> getBreakTagId(long workspaceId)
        {
            var breakTag = await interactorFactory.Tags.GetOrCreate(
                new CreateTagDto(
                    Name: TagName,
                    WorkspaceLocalId: workspaceId,
                    EntityCreationOrigin: EntityCreationOrigin.Pomodoro,
                    EntityCreationAction.Service
                )
            ).Execute();
            return breakTag.Id;
        }

        /// <summary>
        /// The focus or break interval shown in the message comes from the current settings, and
        /// the message carries a DTO for continuing the last focus entry from the notification.
        /// </summary>
        private void showSessionEndNotification(PomodoroState state)
        {
            var resumeTimeEntryDto = ContinuePomodoroTimeEntryDto.From(lastFocusTimeEntry.Value, ContinueTimeEntryMode.PomodoroSessionEndedNotification);

            var (intervalInMinutes, sessionType) = state switch
            {
                PomodoroState.Focus => (settings.Value.FocusIntervalInMinutes, PomodoroSessionType.Focus),
                PomodoroState.Break => (settings.Value.BreakIntervalInMinutes, PomodoroSessionType.Break),
                _ => throw new InvalidOperationException($"Encountered an unsupported Pomodoro state: {state}")
            };

            notification.OnNext(PomodoroNotificationMessage.SessionEnded(sessionType, TimeSpan.FromMinutes(intervalInMinutes), resumeTimeEntryDto));
        }

        /// <summary>
        /// Filters to focus entries and takes the one with the latest start, giving null for an
        /// empty list or when none are focus entries.
        /// </summary>
        private TimeEntry getLastFocusTimeEntry(IEnumerable<TimeEntry> timeEntries)
        {
            timeEntries = timeEntries.Where(te => te.IsPomodoroFocus());

            return timeEntries.Any()
               ? timeEntries.MaxBy(te => te.Start)
               : null;
        }

        /// <summary>
        /// A null DTO is ignored and no focus starts. Otherwise the DTO is stored before StartFocus
        /// so the coming focus continues that entry.
        /// </summary>
        public void ContinueFocus(ContinuePomodoroTimeEntryDto timeEntryToContinue)
        {
            if (timeEntryToContinue is null) return;

            this.timeEntryToContinue = timeEntryToContinue;

            StartFocus();
        }

        public async Task<bool> ConfirmNewTimeEntryStart()
        {
            var isConfirmed = await startNewTimeEntryConfirmation();

            // A dismissed dialog (null) counts as a refusal.
            return isConfirmed ?? false;
        }

        public async Task ShowDisabledFeaturesDisclaimerIfNeeded()
        {
            var preferences = await interactorFactory.Preferences.Get().Execute();
            // The disclaimer appears only when idle detection or autotracking is on and the local
            // flag still asks for it.
            if ((preferences.IdleDetectionSettings.Enabled || preferences.AutotrackingEnabled) && localSettings.ShowPomodoroAutotrackingDisclaimer.CurrentValue)
                await showDisabledFeaturesDisclaimer();
        }

        /// <summary>
        /// The sound loops only during an active focus; turning sounds off, or any other state,
        /// stops playback.
        /// </summary>
        private void playOrStopSounds(bool isSoundsEnabled, string soundName, PomodoroState state)
        {
            if (!isSoundsEnabled)
            {
                soundPlayerService.Stop();
                return;
            }

            switch (state)
            {
                case PomodoroState.Focus:
                    var soundUri = getSoundUri(soundName);
                    soundPlayerService.PlayLooping(soundUri);
                    break;
                default:
                    soundPlayerService.Stop();
                    break;
            }
        }

        /// <summary>
        /// The sounds folder and file are created when missing, so playback always gets a local
        /// file. A name missing from soundMapping is written with the ticking bytes under that
        /// unknown name, and an existing file is reused without being checked.
        /// </summary>
        private Uri getSoundUri(string soundName)
        {
            if (!fileSystem.Directory.Exists(pathProvider.SoundsDirectory))
            {
                fileSystem.Directory.CreateDirectory(pathProvider.SoundsDirectory);
            }

            var soundLocation = fileSystem.Path.Combine(pathProvider.SoundsDirectory, $"{soundName}.mp3");
            if (!fileSystem.File.Exists(soundLocation))
            {
                var writeSoundFile = soundMapping.TryGetValue(soundName, out var createSoundFile)
                    ? createSoundFile
                    : () => Resources.TickingSound;

                fileSystem.File.WriteAllBytes(soundLocation, writeSoundFile());
            }

            return new Uri(soundLocation);
        }

        /// <summary>
        /// Ends the pipelines that were added to the composite in the constructor.
        /// </summary>
        public void Dispose()
        {
            disposable.Dispose();
        }
    }
}
