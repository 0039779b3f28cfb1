/*
 * Shows the favorites list, an empty-state message and an add button. The panel hides itself when
 * favorites are unavailable. A toggle switches the list between a single horizontally scrolling
 * row and a wrapping layout. The toggle itself is shown only when the items overflow one row. That
 * check reruns, throttled, after size, list or layout changes.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ReactiveUI;
using Weldeza.Core.Desktop.UI.ViewModels.Controls;
using Weldeza.Shared;
using Weldeza.Shared.Extensions;
using Weldeza.WPF.Extensions;

namespace Weldeza.WPF.Controls;

public partial class FavoritesPanel : ReactiveUserControl<FavoritesViewModel>
{
    /// <summary>
    /// This is the height of one row of pills. A wrap panel taller than this means the items span
    /// more than one row.
    /// </summary>
    private const int favoriteItemHeight = 30;

    public FavoritesPanel()
    {
        InitializeComponent();

        this.WhenActivated(onActivated);
    }

    private void onActivated(CompositeDisposable disposable)
    {
        ViewModel.AreFavoritesAvailable
            .Select(VisibilityConverterExtensions.CollapseIfFalse)
            .BindTo(this, view => view.Visibility)
            .DisposeWith(disposable);

        ViewModel.Favorites.BindTo(this, view => view.FavoritesItemsControl.ItemsSource)
            .DisposeWith(disposable);

        // Setting AlternationCount to the item count makes each item's AlternationIndex unique,
        // from 0 to n-1, instead of cycling.
        ViewModel.Favorites.Select(favorites => favorites.Count).BindTo(this, view => view.FavoritesItemsControl.AlternationCount)
            .DisposeWith(disposable);

        ViewModel.HasFavorites.Select(VisibilityConverterExtensions.CollapseIfTrue)
            .BindTo(this, view => view.NoFavoritesTextBlock.Visibility)
            .DisposeWith(disposable);

        ViewModel.HasFavorites.Select(VisibilityConverterExtensions.CollapseIfFalse)
            .BindTo(this, view => view.FavoritesItemsControl.Visibility)
            .DisposeWith(disposable);

        // A null IsChecked value, meaning indeterminate, is treated as collapsed.
        this.WhenAnyValue(view => view.ExpandCollapseButton.IsChecked)
            .Select(isExpanded => isExpanded.GetValueOrDefault())
            .Subscribe(expandCollapsePanel)
            .DisposeWith(disposable);

        this.WhenAnyValue(view => view.AddFavoriteButton.IsEnabled)
            .Subscribe(updateAddButtonTooltip)
            .DisposeWith(disposable);

        var sizeChanged = this.Events().SizeChanged.SelectUnit();
        var favoritesChanged = ViewModel.Favorites.SelectUnit();
        var layoutUpdated = FavoritesItemsControl.Events().LayoutUpdated.SelectUnit();

        // LayoutUpdated fires very often, so the check waits for 100 ms of quiet first. Throttle
        // emits on a timer thread, so the visual-tree inspection is marshalled back to the UI
        // thread.
        Observable.Merge(sizeChanged, favoritesChanged, layoutUpdated)
            .Throttle(TimeSpan.FromMilliseconds(100))
            .ObserveOnMainThread()
            .Select(_ => isExpandCollapseButtonVisible())
            .Select(VisibilityConverterExtensions.CollapseIfFalse)
            .BindTo(this, view => view.ExpandCollapseButton.Visibility)
            .DisposeWith(disposable);

        this.BindCommand(ViewModel, vm => vm.AddFavorite, v => v.AddFavoriteButton)
            .DisposeWith(disposable);

        ViewModel.CreateFavoriteDialog.BindToView(this)
            .DisposeWith(disposable);
    }

    /// <summary>
    /// Which child exists depends on the active style. The horizontal template is judged by whether
    /// it can scroll, and the wrap template by whether it spans more than one row. If neither child
    /// is found yet, the toggle stays hidden.
    /// </summary>
    private bool isExpandCollapseButtonVisible()
    {
        var horizontalScrollViewer = FavoritesItemsControl.FindChild<ScrollViewer>();
        if (horizontalScrollViewer is not null)
        {
            return horizontalScrollViewer.ScrollableWidth > 0;
        }

        var wrapPanel = FavoritesItemsControl.FindChild<WrapPanel>();
        if (wrapPanel is null) return false;

        return wrapPanel.ActualHeight > favoriteItemHeight;
    }

    private void expandCollapsePanel(bool isExpanded)
    {
        FavoritesItemsControl.Style = isExpanded
            ? (Style)Resources["WrapPanelTemplate"]
            : (Style)Resources["HorizontalScrollTemplate"];
    }

    /// <summary>
    /// Marking the event handled stops it from bubbling to outer scroll containers. The vertical
    /// wheel is turned into horizontal scrolling: at offset 200, a wheel-up Delta of 120 moves to
    /// 80, which scrolls left.
    /// </summary>
    private void handleMouseWheel(object sender, MouseWheelEventArgs e)
    {
        e.Handled = true;
        var scrollViewer = (ScrollViewer)sender;
        scrollViewer.ScrollToHorizontalOffset(scrollViewer.HorizontalOffset - e.Delta);
    }

    /// <summary>
    /// The tooltip explaining the favorites limit appears only while the add button is disabled.
    /// </summary>
    private void updateAddButtonTooltip(bool isEnabled)
        => AddFavoriteButton.ToolTip = isEnabled ? null : new ToolTip { Content = Weldeza.Shared.Resources.FavoritesMaxCount };
}
