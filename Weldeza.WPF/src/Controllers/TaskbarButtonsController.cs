/*
 * Mirrors the view model's list of taskbar buttons into the thumbnail toolbar of the window's
 * TaskbarItemInfo. Each new list replaces all thumb buttons, copying description, enabled state
 * and command, and looks each icon up by name in a XAML resource dictionary. Disposing stops
 * further updates.
 */
using System;
using System.Collections.Immutable;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shell;
using Weldeza.Core.Desktop.UI.ViewModels;

namespace Weldeza.WPF.Controllers
{
    public class TaskbarButtonsController : IDisposable
    {
        private readonly TaskbarItemInfo taskBarItemInfo;
        private readonly CompositeDisposable disposable = new CompositeDisposable();

        public TaskbarButtonsController(TaskbarItemInfo taskBarItemInfo, TaskbarViewModel viewModel)
        {
            this.taskBarItemInfo = taskBarItemInfo;

            viewModel.Buttons
                .Subscribe(onButtonsChanged)
                .DisposeWith(disposable);
        }

        private void onButtonsChanged(ImmutableList<TaskbarButton> buttons)
        {
            // Loaded again on every change; icons are looked up by IconName, and a missing key or
            // a value that is not an ImageSource leaves that button with no image.
            var iconsResource = new ResourceDictionary
            {
                Source = new Uri("pack://application:,,,/src/Resources/Styles/TaskbarButtonIcons.xaml")
            };

            // Clearing first makes the toolbar show exactly the latest list, in its order; an
            // empty list removes all buttons.
            taskBarItemInfo.ThumbButtonInfos.Clear();

            foreach (var button in buttons)
            {
                // DismissWhenClicked is false, so the thumbnail preview stays open after a button
                // is clicked.
                taskBarItemInfo.ThumbButtonInfos.Add(new ThumbButtonInfo
                {
                    Description = button.Description,
                    ImageSource = iconsResource[button.IconName] as ImageSource,
                    DismissWhenClicked = false,
                    IsEnabled = button.IsEnabled,
                    Command = button.Command
                });
            }
        }

        public void Dispose()
            => disposable.Dispose();
    }
}
