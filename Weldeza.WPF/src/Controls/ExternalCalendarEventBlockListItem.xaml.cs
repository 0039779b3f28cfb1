/*
 * Shows one external calendar event as a block. When a view model is bound, it sets the title,
 * tooltip and block height, and collapses the title for blocks under 20 units tall. It recolors on
 * each theme change. Colors come from the view model's adjusted foreground and background, falling
 * back to theme resources. The background is drawn at BackgroundOpacity.
 */
using ReactiveUI;
using System.Reactive.Disposables;
using System.Windows;
using Weldeza.Core.Desktop.UI.CalendarUI;
using Weldeza.Core.Extensions;
using Weldeza.Shared;
using Weldeza.WPF.Extensions;
using Weldeza.WPF.Services;
using Weldeza.Shared.Extensions;

namespace Weldeza.WPF.Controls
{
    public partial class ExternalCalendarEventBlockListItem : ReactiveUserControl<ExternalCalendarEventBlockViewModel>
    {
        public const double BackgroundOpacity = 0.26;
        public const double MinimalBlockHeightToShowContent = 20;

        public ExternalCalendarEventBlockListItem()
        {
            InitializeComponent();

            this.WhenActivated(disposable =>
            {
                this.WhenAnyViewModel(setupViewModelBindings)
                    .DisposeWith(disposable);
            });
        }

        private void setupViewModelBindings(ExternalCalendarEventBlockViewModel viewModel, CompositeDisposable disposable)
        {
            // Colors are resolved again on each ThemeChanged emission because the fallback colors
            // come from theme resources.
            Theming.ThemeChanged
                .StartImmediately()
                .Subscribe(updateColors)
                .DisposeWith(disposable);
            
            // Visibility is computed once from the height at setup. Unlike rootBorder.Height
            // below, it does not follow later Height changes.
            CalendarEventTitleTextBlock.Visibility = (viewModel.Height < MinimalBlockHeightToShowContent)
                .CollapseIfTrue();
            
            CalendarEventTitleTextBlock.Text = viewModel.Event.Title;
            
            viewModel
                .WhenAnyValue(vm => vm.Height)
                .BindTo(this, v => v.rootBorder.Height)
                .DisposeWith(disposable);

            BlockToolTip.Content = viewModel.TooltipText;
        }

        private void updateColors()
        {
            
            // Requires both resources to exist as Color values; otherwise the unboxing cast
            // throws.
            var uiGray900 = ((System.Windows.Media.Color)Application.Current.TryFindResource("Color.UI")).ToWeldezaColor();
            var uiGray050 = ((System.Windows.Media.Color)Application.Current.TryFindResource("Color.UI_050")).ToWeldezaColor();
            // A null view-model color falls back to the theme resource. Background uses the second
            // resource, foreground the first.
            var foregroundColor = ViewModel.ForegroundColor?.ToAdjustedColor() ?? uiGray900;
            var backgroundColor = ViewModel.BackgroundColor?.ToAdjustedColor() ?? uiGray050;
            
            CalendarEventTitleTextBlock.Foreground = foregroundColor.ToBrush();
            blockBackground.Background = backgroundColor.ToBrush(BackgroundOpacity);
        }
    }
}
