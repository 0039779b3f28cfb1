/*
 * Shows news items one at a time in an embedded web view: each item emitted by the view model sets
 * the window title and navigates to the item's URL, while the previous and next buttons run the
 * view model's commands. While a page is loading, the position label shows a loading text instead
 * of the view model's label.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Controls;
using ReactiveUI;
using Weldeza.Core.Desktop.UI.ViewModels;
using Weldeza.Networking.NewsApi;
using Weldeza.Shared;
using Weldeza.Shared.Extensions;
using Weldeza.WPF.Extensions;

namespace Weldeza.WPF.Windows
{
    public partial class NewsFeedWindow : DisposableSubscriptionWindow<NewsFeedViewModel>
    {
        public NewsFeedWindow()
        {
            InitializeComponent();
        }

        protected override void OnActivated(CompositeDisposable disposable)
        {
            ViewModel.NewsItem
                .Subscribe(openPage)
                .DisposeWith(disposable);

            this.BindCommand(ViewModel, vm => vm.ShowPreviousItem, v => v.previousButton)
                .DisposeWith(disposable);

            this.BindCommand(ViewModel, vm => vm.ShowNextItem, v => v.nextButton)
                .DisposeWith(disposable);

            // Emits true when navigation starts and false when it completes; StartWith(false)
            // gives CombineLatest a first value, so the label appears before any navigation.
            var isOverridden = Observable.Merge(
                    webView.OnNavigationStarting().SelectValue(true),
                    webView.OnNavigationCompleted().SelectValue(false))
                .StartWith(false);

            ViewModel.CurrentNewsItemLabel
                .CombineLatest(isOverridden, (label, isOverride) => isOverride ? Weldeza.Shared.Resources.Loading : label)
                .Subscribe(label => currentNewsItemLabel.Text = label)
                .DisposeWith(disposable);
        }

        private void openPage(NewsItem item)
        {
            Title = item.Title;
            webView.Source = new Uri(item.Url);
        }
    }
}
