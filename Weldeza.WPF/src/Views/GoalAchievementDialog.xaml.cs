/*
 * Shows a goal-achievement dialog that closes through its view model's Done command, which the
 * Done button, Enter, Escape or a click outside can fire. All bindings are made on activation and
 * disposed when it ends, and the goal name, streak text and streak visibility are copied in once
 * at that point.
 */
using System;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ReactiveUI;
using Weldeza.Core.Desktop.UI.ViewModels;
using Weldeza.Shared.Extensions;
using Weldeza.WPF.Extensions;
using Key = System.Windows.Input.Key;

namespace Weldeza.WPF.Views
{
    public partial class GoalAchievementDialog : ContentDialog.ContentDialogViewBase<GoalAchievementViewModel>
    {
        public GoalAchievementDialog()
        {
            InitializeComponent();

            this.WhenActivated(onActivated);
        }

        private void onActivated(CompositeDisposable disposable)
        {
            this.BindCommand(ViewModel, vm => vm.Done, view => view.DoneButton)
                .DisposeWith(disposable);

            this.Events().PreviewKeyDown
                .Where(args => args.Key == Key.Enter || args.Key == Key.Escape)
                .DoHandleEvent()
                .SelectUnit()
                .InvokeCommand(ViewModel.Done)
                .DisposeWith(disposable);

            ClickedAway
                .SelectUnit()
                .InvokeCommand(ViewModel.Done)
                .DisposeWith(disposable);

            // Hiding on the command's output rather than in each trigger means every path to Done
            // closes the dialog the same way.
            ViewModel.Done
                .Subscribe(_ => Hide())
                .DisposeWith(disposable);

            GoalNameTextBlock.Text = ViewModel.GoalName;
            StreakPanel.Visibility = ViewModel.IsStreakHidden.CollapseIfTrue();
            StreakTextBlock.Text = ViewModel.StreakText;
        }
    }
}
