/*
 * A toggle button that opens a tag drop-down and can show the selected tags as text.
 * setupViewModelSubscriptions runs through WhenAnyViewModel once a view model is present. It hands
 * the provider's TagsDropDown view model to the child drop-down and keeps the toggle's checked
 * state and the drop-down's open state in step in both directions. The formatted tag list drives
 * both the summary text and IsFilled, and the summary's visibility depends on ShowTagsSummary and
 * on that text.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;
using Weldeza.Shared;
using Weldeza.Shared.Model.Extensions;
using Weldeza.Core.Desktop.UI.ViewModels;
using static System.Reactive.Linq.Observable;
using Weldeza.WPF.Extensions;
using System.Reactive.Linq;
using System.Windows.Controls.Primitives;

namespace Weldeza.WPF.Controls
{
    public partial class TagButton : ReactiveUserControl<ITagSelectionProvider>
    {
        /// <summary>
        /// Set from code rather than by the user: it becomes true whenever the formatted tag text
        /// is non-empty.
        /// </summary>
        public static readonly DependencyProperty IsFilledProperty =
            DependencyProperty.Register(nameof(IsFilled), typeof(bool), typeof(TagButton), new PropertyMetadata(false));

        /// <summary>
        /// Defaults to true; its value is copied to the drop-down only while subscriptions are set
        /// up for a view model, so later changes do not reach it.
        /// </summary>
        public static readonly DependencyProperty IsSelectionEnabledProperty =
            DependencyProperty.Register(nameof(IsSelectionEnabled), typeof(bool), typeof(TagButton),
                new PropertyMetadata(true));

        public bool IsFilled
        {
            get => (bool) GetValue(IsFilledProperty);
            set => SetValue(IsFilledProperty, value);
        }

        public bool IsSelectionEnabled
        {
            get => (bool) GetValue(IsSelectionEnabledProperty);
            set => SetValue(IsSelectionEnabledProperty, value);
        }

        /// <summary>
        /// Plain CLR property, read once per view model in shouldTagsSummaryBeCollapsed, so a
        /// change after setup has no effect until the subscriptions are rebuilt.
        /// </summary>
        public bool ShowTagsSummary { get; set; }

        public TagButton()
        {
            InitializeComponent();

            this.WhenActivated(d =>
            {
                // The registration returned by WhenAnyViewModel is disposed on deactivation, along
                // with the subscriptions it set up.
                this.WhenAnyViewModel(setupViewModelSubscriptions).DisposeWith(d);
            });
        }

        /// <summary>
        /// With the summary shown, it collapses only while its text is null or empty; otherwise it
        /// is always collapsed.
        /// </summary>
        /// <summary>
        /// Lists the chosen tags and opens the tag drop-down of the view model.
        /// </summary>
        private void setupViewModelSubscriptions(ITagSelectionProvider viewModel, CompositeDisposable disposable)
        {
            tagsDropDown.ViewModel = viewModel.TagsDropDown;
            tagsDropDown.IsSelectionEnabled = IsSelectionEnabled;

            // A click pushes the toggle's new checked state into IsDropDownOpen. The subscription
            // below writes IsDropDownOpen back to IsChecked, so closing the drop-down from
            // elsewhere also unchecks the toggle.
            tagToggleButton.Events().Click
                .Subscribe(_ => viewModel.TagsDropDown.IsDropDownOpen.Accept(tagToggleButton.IsChecked == true))
                .DisposeWith(disposable);

            viewModel.TagsDropDown.IsDropDownOpen
                .ObserveOnMainThread()
                .Subscribe(isOpen => tagToggleButton.IsChecked = isOpen)
                .DisposeWith(disposable);

            // Null Tags becomes an empty string, which clears the summary and sets IsFilled to
            // false.
            this.WhenAnyValue(view => view.ViewModel.Tags)
                .Select(tags => tags?.Values.FormatTags() ?? "")
                .ObserveOnMainThread()
                .Subscribe(text =>
                {
                    tagsSummaryTextBlock.Text = text;
                    IsFilled = !string.IsNullOrEmpty(text);
                })
                .DisposeWith(disposable);

            // The text this watches is written by the Tags subscription above, so visibility
            // follows each new tag list.
            shouldTagsSummaryBeCollapsed()
                .ObserveOnMainThread()
                .Subscribe(isCollapsed => tagsSummaryTextBlock.Visibility = isCollapsed.CollapseIfTrue())
                .DisposeWith(disposable);
        }

        private IObservable<bool> shouldTagsSummaryBeCollapsed()
        {
            // When the summary is off, Return(true) emits a single value, so the text block stays
            // collapsed regardless of its text.
            return ShowTagsSummary
                ? this.WhenAnyValue(view => view.tagsSummaryTextBlock.Text).Select(string.IsNullOrEmpty)
                : Return(true);
        }
    }
}
