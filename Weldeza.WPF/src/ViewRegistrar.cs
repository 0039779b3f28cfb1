using System;
using System.Windows;
using ReactiveUI;
using Splat;
using Weldeza.Core.Desktop.UI.Navigation.DialogInteraction;
using Weldeza.Core.Desktop.UI.ViewModels;
using Weldeza.WPF.Views;
using Weldeza.WPF.Views.ContentDialog;
using Weldeza.WPF.Windows;
using Weldeza.WPF.Windows.Preferences.Autotracking;

namespace Weldeza.WPF
{
    /// <summary>
    /// Tells ReactiveUI which view shows which view model: routed screens, content dialogs and
    /// windows. Every lookup builds a new view.
    /// </summary>
    public static class ViewRegistrar
    {
        public static void RegisterViews(IMutableDependencyResolver resolver)
        {
            view<LoginViewModel>(resolver, () => new LoginView());
            view<MainViewModel>(resolver, () => new MainView());
            view<WelcomeWindowViewModel>(resolver, () => new WelcomeWindowView());
            view<NoWorkspaceViewModel>(resolver, () => new NoAccessView());
            view<TokenResetViewModel>(resolver, () => new TokenResetView());
            view<ListViewModel>(resolver, () => new ListView());
            view<CalendarViewModel>(resolver, () => new CalendarView());
            view<PomodoroViewModel>(resolver, () => new PomodoroView());

            dialog<SimpleDialogViewModel>(resolver, () => new SimpleDialog());
            dialog<AutoTrackInfoDialogViewModel>(resolver, () => new AutoTrackInfoDialog());
            dialog<CreateFavoriteViewModel>(resolver, () => new CreateFavoriteDialog());
            dialog<CreateProjectViewModel>(resolver, () => new CreateProjectDialog());
            dialog<EditGoalViewModel>(resolver, () => new EditGoalDialog());
            dialog<EditTimeEntryDialogViewModel>(resolver, () => new EditTimeEntryDialog());
            dialog<GoalAchievementViewModel>(resolver, () => new GoalAchievementDialog());
            dialog<PomodoroAutotrackingAndIdleDisclaimerDialogViewModel>(resolver, () => new PomodoroAutotrackingAndIdleDisclaimerDialog());
            dialog<SplitTimeEntryDialogViewModel>(resolver, () => new SplitTimeEntryDialog());
            dialog<TryWeldezaModalViewModel>(resolver, () => new TryWeldezaModalDialog());

            window<PreferencesWindowViewModel>(resolver, () => new PreferencesWindow());
            window<ExportImportWindowViewModel>(resolver, () => new ExportImportWindow());
            window<FeedbackWindowViewModel>(resolver, () => new FeedbackWindow());
            window<MiniTimerViewModel>(resolver, () => new MiniTimerWindow());
            window<IdleNotificationViewModel>(resolver, () => new IdleNotificationWindow());
            window<NewsFeedViewModel>(resolver, () => new NewsFeedWindow());
            window<AutotrackingRuleEditorViewModel>(resolver, () => new AutotrackingRuleEditorWindow());
        }

        /// <summary>
        /// Converters that one-way bindings from view-model flags to Visibility need.
        /// </summary>
        public static void RegisterValueConverters(IMutableDependencyResolver resolver)
            => resolver.RegisterConstant(new BooleanToVisibilityTypeConverter(), typeof(IBindingTypeConverter));

        private static void view<TViewModel>(IMutableDependencyResolver resolver, Func<IViewFor<TViewModel>> create)
            where TViewModel : class
            => resolver.Register(create, typeof(IViewFor<TViewModel>));

        private static void dialog<TViewModel>(IMutableDependencyResolver resolver, Func<IDialogFor<TViewModel>> create)
            where TViewModel : class
            => resolver.Register(create, typeof(IDialogFor<TViewModel>));

        private static void window<TViewModel>(IMutableDependencyResolver resolver, Func<IWindowFor<TViewModel>> create)
            where TViewModel : class
            => resolver.Register(create, typeof(IWindowFor<TViewModel>));

        /// <summary>
        /// True shows, false collapses.
        /// </summary>
        private sealed class BooleanToVisibilityTypeConverter : IBindingTypeConverter
        {
            public int GetAffinityForObjects(Type fromType, Type toType)
                => fromType == typeof(bool) && toType == typeof(Visibility) ? 10 : 0;

            public bool TryConvert(object from, Type toType, object conversionHint, out object result)
            {
                result = from is true ? Visibility.Visible : Visibility.Collapsed;
                return from is bool;
            }
        }
    }
}
