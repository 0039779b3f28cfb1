/*
 * Backs the autotracking preferences screen: it loads the stored preferences once, keeps them and
 * the service's current rules as baselines, and exposes editable copies for binding. Rule view
 * models are rebuilt from the service whenever IsEnabled changes. The add and edit editor commands
 * then patch that list by rule Id. Save compares every editable value against its baseline and
 * writes only the differing ones into the caller's DTO and settings-group list, sending the rule
 * list through the interactor when rules or the enabled flag moved.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using ReactiveUI;
using Weldeza.Core.Analytics;
using Weldeza.Core.Analytics.Events;
using Weldeza.Core.Desktop.UI.Extensions;
using Weldeza.Core.Desktop.UI.Navigation;
using Weldeza.Core.Desktop.UI.Services.Autotracking;
using Weldeza.Core.Desktop.UI.ViewModels.Autotracking;
using Weldeza.Core.Desktop.UI.ViewModels.Base;
using Weldeza.Core.Interactors;
using Weldeza.Core.Services;
using Weldeza.Shared;
using Weldeza.Shared.Analytics;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Models.Autotracking;
using Weldeza.Shared.Models.DTO;

namespace Weldeza.Core.Desktop.UI.ViewModels
{
    public class AutotrackingPreferencesViewModel : ReactiveUI.ReactiveObject, ILoadableViewModel
    {
        /// <summary>
        /// Baseline rules, taken once at construction, that Save compares the edited list against
        /// by Id and by value.
        /// </summary>
        private readonly ImmutableList<AutotrackingRule> initialRules;

        private readonly CompositeDisposable disposable = new CompositeDisposable();

        private readonly IInteractorFactory interactorFactory;
        private readonly IAutotrackingService autotrackingService;
        private readonly IAnalyticsService analyticsService;
        private readonly IAutotrackingRuleViewModelFactory ruleViewModelFactory;

        /// <summary>
        /// Baselines filled by initializeProperties; until the first preferences value arrives they
        /// keep their default values.
        /// </summary>
        private bool initialIsEnabled;
        private bool initialIsDelayDurationEnabled;
        private TimeSpan initialDelayDuration;
        private bool initialIsStopOnNoRuleMatchEnabled;

        [ReactiveUI.Fody.Helpers.Reactive]
        public ImmutableList<IAutotrackingRuleViewModel> RulesViewModels { get; private set; } = ImmutableList<IAutotrackingRuleViewModel>.Empty;

        [ReactiveUI.Fody.Helpers.Reactive]
        public bool IsEnabled { get; set; }

        [ReactiveUI.Fody.Helpers.Reactive]
        public bool IsDelayDurationEnabled { get; set; }

        [ReactiveUI.Fody.Helpers.Reactive]
        public TimeSpan DelayDuration { get; set; }

        [ReactiveUI.Fody.Helpers.Reactive]
        public bool IsStopOnNoRuleMatchEnabled { get; set; }

        public DelayDurationViewModel[] AvailableDelayDurationsViewModels { get; }

        public ReactiveUI.ReactiveCommand<AutotrackingRuleEditorViewModelInput, AutotrackingRuleEditorViewModel> Edit { get; }

        public ReactiveUI.ReactiveCommand<AutotrackingRuleEditorViewModelInput, AutotrackingRuleEditorViewModel> Add { get; }

        public AutotrackingPreferencesViewModel(
            IRootViewModel rootViewModel,
            IInteractorFactory interactorFactory,
            IAutotrackingService autotrackingService,
            ISchedulerProvider schedulerProvider,
            IAnalyticsService analyticsService,
            IAutotrackingRuleViewModelFactory ruleViewModelFactory
        )
        {
            this.interactorFactory = interactorFactory;
            this.autotrackingService = autotrackingService;
            this.analyticsService = analyticsService;
            this.ruleViewModelFactory = ruleViewModelFactory;

            AvailableDelayDurationsViewModels = new[]
            {
                new DelayDurationViewModel(TimeSpan.FromSeconds(5)),
                new DelayDurationViewModel(TimeSpan.FromSeconds(15)),
                new DelayDurationViewModel(TimeSpan.FromSeconds(30)),
                new DelayDurationViewModel(TimeSpan.FromMinutes(1)),
                new DelayDurationViewModel(TimeSpan.FromMinutes(5))
            };

            // FirstAsync takes only the first preferences emission, so later preference changes do
            // not overwrite values the user is editing.
            interactorFactory.Preferences.ObserveChanges().Execute()
                .ObserveOn(schedulerProvider.MainScheduler)
                .FirstAsync()
                .Subscribe(initializeProperties)
                .DisposeWith(disposable);

            initialRules = autotrackingService.Rules.Select(rule => rule.Clone()).ToImmutableList();

            Add = rootViewModel.CreateLoadCommand<AutotrackingRuleEditorViewModelInput, AutotrackingRuleEditorViewModel>();
            Edit = rootViewModel.CreateLoadCommand<AutotrackingRuleEditorViewModelInput, AutotrackingRuleEditorViewModel>();
            // The edit command is handed to the factory before the IsEnabled subscription below
            // builds the first rule view models.
            ruleViewModelFactory.CacheEditCommand(Edit);

            // Switch follows only the output of the latest editor view model; saved rules replace
            // their Id match, and removed rules drop out.
            Edit.Switch(vm => vm.Output)
                .Where(output => output.IsSave)
                .Select(output => output.Rule)
                .Subscribe(replaceRuleViewModel)
                .DisposeWith(disposable);

            Edit.Switch(vm => vm.Output)
                .Where(output => output.IsRemove)
                .Select(output => output.Rule)
                .Subscribe(removeRule)
                .DisposeWith(disposable);

            // No IsSave filter here, so every output from the add editor is turned into a view
            // model and appended.
            Add.Switch(vm => vm.Output)
                .Select(output => output.Rule)
                .Select(ruleViewModelFactory.CreateViewModel)
                .Subscribe(addNewRuleViewModel)
                .DisposeWith(disposable);

            // WhenAnyValue emits the current value on subscription as well as on each change, so
            // the rule list is built at start-up and rebuilt from the service on each toggle,
            // discarding unsaved local adds, edits and removals.
            this.WhenAnyValue(vm => vm.IsEnabled)
                .Subscribe(updateRulesViewModels)
                .DisposeWith(disposable);

            // The comparison with the baseline tracks only moves away from the loaded value. For
            // example, if it loaded false, switching on is tracked but switching back off is not.
            this.ObservePropertyValue(vm => vm.IsEnabled)
                .Where(isEnabled => isEnabled != initialIsEnabled)
                .Subscribe(isEnabledToggled)
                .DisposeWith(disposable);
        }

        private void initializeProperties(Weldeza.Shared.Models.Preferences preferences)
        {
            // Assignment is right-associative, so the baseline is set before IsEnabled raises its
            // change, and the load itself passes no value through the toggle filter.
            IsEnabled = initialIsEnabled = preferences.AutotrackingEnabled;
            IsDelayDurationEnabled = initialIsDelayDurationEnabled = preferences.AutoTrackerDelayEnabled;
            DelayDuration = initialDelayDuration = preferences.AutoTrackerDelay;
            IsStopOnNoRuleMatchEnabled = initialIsStopOnNoRuleMatchEnabled = preferences.AutoTrackerStopOnNoRuleMatchEnabled;
        }

        private async Task updateRulesViewModels()
        {
            await autotrackingService.RefreshAutotrackingRules();

            // Refresh is awaited first, so the list reflects the service's rules after the
            // refresh.
            RulesViewModels = autotrackingService.Rules
                .Select(rule => rule.Clone())
                .Select(ruleViewModelFactory.CreateViewModel)
                .ToImmutableList();
        }

        private void replaceRuleViewModel(AutotrackingRule rule)
        {
            var editedViewModel = ruleViewModelFactory.CreateViewModel(rule);

            RulesViewModels = RulesViewModels
                .ReplaceWhere(rvm => rvm.Rule.Id == rule.Id, _ => editedViewModel)
                .ToImmutableList();
        }

        private void addNewRuleViewModel(IAutotrackingRuleViewModel addedRuleViewModel)
        {
            RulesViewModels = RulesViewModels.Add(addedRuleViewModel);
        }

        private void removeRule(AutotrackingRule rule)
        {
            // Drops every entry with the rule's Id; an unknown Id leaves the list unchanged.
            RulesViewModels = RulesViewModels.Where(rvm => rvm.Rule.Id != rule.Id).ToImmutableList();
        }

        public async Task Save(List<SettingsGroup> settingChanges, EditPreferencesDto updateDto)
        {
            var editedRules = RulesViewModels.Select(vm => vm.Rule).ToImmutableList();

            var autotrackerEnabledChanged = initialIsEnabled != IsEnabled;
            var ruleCountChanged = editedRules.Count != initialRules.Count;
            // Join pairs each edited rule with the baseline rule of the same Id and maps each pair
            // through rulesNotEqual.
            var rulesEdited = editedRules.Join(initialRules, rule => rule.Id, rulesNotEqual).Any(CommonFunctions.IsTrue);
            // Catches lists with equal counts but different Ids. For example, baseline Ids {1,2}
            // and edited {1,3} give equal counts and an equal pair for Id 1, yet Id 3 is new.
            var rulesReplaced = !editedRules.All(e => initialRules.Any(i => i.Id == e.Id));
            var rulesChanged = ruleCountChanged || rulesEdited || rulesReplaced;

            var delayEnabledChanged = initialIsDelayDurationEnabled != IsDelayDurationEnabled;
            var delayValueChanged = initialDelayDuration != DelayDuration;
            var stopOnNoRuleMatchChanged = initialIsStopOnNoRuleMatchEnabled != IsStopOnNoRuleMatchEnabled;

            var anyChanges = autotrackerEnabledChanged || rulesChanged || delayEnabledChanged || delayValueChanged || stopOnNoRuleMatchChanged;

            // With nothing changed, neither the DTO nor settingChanges is touched.
            if (!anyChanges)
                return;

            // The enabled flag and the rules travel together, and the rule update is awaited
            // before the delay fields are written.
            if (autotrackerEnabledChanged || rulesChanged)
            {
                updateDto.AutotrackingEnabled = IsEnabled;
                updateDto.AutotrackingRulesUpdated = true;
                await interactorFactory.Autotracking.UpdateAutotrackingRules(editedRules).Execute();
            }

            if (delayEnabledChanged)
                updateDto.AutoTrackerDelayEnabled = IsDelayDurationEnabled;

            if (delayValueChanged)
                updateDto.AutoTrackerDelay = DelayDuration;

            if (stopOnNoRuleMatchChanged)
                updateDto.AutoTrackerStopOnNoRuleMatchEnabled = IsStopOnNoRuleMatchEnabled;

            // Added whenever anything changed, including when only the delay or stop setting
            // changed.
            settingChanges.Add(SettingsGroup.AutotrackingRules);
        }

        /// <summary>
        /// Different runtime types always count as unequal. Only the two listed rule types are
        /// compared by Equals; any other type hits the false arm and, once negated, is always
        /// reported as edited.
        /// </summary>
        private bool rulesNotEqual(AutotrackingRule rule1, AutotrackingRule rule2)
            => rule1.GetType() != rule2.GetType() || !(rule1 switch
            {
                AppTitleKeywordRule r => r.Equals(rule2),
                AtSpecificTimeRule r => r.Equals(rule2),
                _ => false,
            });

        private void isEnabledToggled(bool isEnabled)
        {
            analyticsService.Track(new AutoTrackerToggledEvent(isEnabled, "windows"));

            if (!isEnabled)
                return;

            // On enabling, the delay is switched on exactly when no rule view models exist and
            // switched off otherwise.
            IsDelayDurationEnabled = RulesViewModels.Count == 0;
        }

        /// <summary>
        /// Disposing ends every subscription, including the pending first-preferences one.
        /// </summary>
        public void Dispose() => disposable.Dispose();

        public record DelayDurationViewModel(TimeSpan DelayDuration)
        {
            /// <summary>
            /// Only the five durations offered in AvailableDelayDurationsViewModels have text. For
            /// example, one minute gives TotalSeconds 60, which yields "1" with the minute unit;
            /// any other duration throws when Text is read.
            /// </summary>
            public string Text => DelayDuration.TotalSeconds switch
            {
                5                              => $"5 {Resources.UnitSecond}",
                15                             => $"15 {Resources.UnitSecond}",
                30                             => $"30 {Resources.UnitSecond}",
                60                             => $"1 {Resources.UnitMin}",
                300                            => $"5 {Resources.UnitMin}",
                _                              => throw new NotSupportedException()
            };
        }
    }
}
