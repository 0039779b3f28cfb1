/*
 * Shows one favorite as a pill and wires its actions. Its background tint and formatted
 * description both come from the project color adjusted for the current theme, and they are
 * recomputed whenever the theme changes. The remove and start commands are bound to buttons, and
 * the icons are shown or hidden from the view model's state. The pill also binds the view model's
 * edit dialog to its window. When Index is below ten, it adds a tooltip and registers a Ctrl+digit
 * shortcut on that window. Analytics tell click starts from shortcut starts, and public favorites
 * from private ones.
 */
using System;
using System.CodeDom.Compiler;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Xaml.Behaviors;
using ReactiveUI;
using Weldeza.Core;
using Weldeza.Core.Desktop.UI.ViewModels.Controls;
using Weldeza.Core.Extensions;
using Weldeza.Shared;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Models.Analytics;
using Weldeza.WPF.Extensions;
using Weldeza.WPF.Services;

namespace Weldeza.WPF.Controls;

public partial class FavoritePill : ReactiveUserControl<FavoriteViewModel>
{
    /// <summary>
    /// Only pills with Index 0 to 9 get a shortcut. Index 9 maps to Ctrl+0, the tenth key on the
    /// digit row.
    /// </summary>
    private const int maxKeyboardShortcutIndex = 10;

    public static readonly DependencyProperty IndexProperty =
        DependencyProperty.Register(nameof(Index), typeof(int), typeof(FavoritePill), new PropertyMetadata(0));

    public int Index
    {
        get => (int)GetValue(IndexProperty);
        set => SetValue(IndexProperty, value);
    }

    public FavoritePill()
    {
        InitializeComponent();

        this.WhenActivated(disposable =>
        {
            this.WhenAnyViewModel(setupViewModelSubscriptions)
                .DisposeWith(disposable);
        });
    }

    private void setupViewModelSubscriptions(FavoriteViewModel viewModel, CompositeDisposable disposable)
    {
        // The tint and the description share this theme-driven pipeline, so they update together
        // after a theme switch.
        var adjustedProjectColor = Theming.ThemeChanged
            .StartImmediately()
            .Select(_ => ViewModel.ProjectColor.ToAdjustedColor());

        adjustedProjectColor
            .Select(color => color.ToBrush(0.15))
            .Subscribe(color => RootGrid.Background = color)
            .DisposeWith(disposable);

        adjustedProjectColor
            .Select(ViewModel.GetFormattedDescription)
            .Subscribe(description => FavoriteTextBlock.FormattedText = description)
            .DisposeWith(disposable);

        this.BindCommand(ViewModel, vm => vm.RemoveFavorite, v => v.RemoveFavoriteButton)
            .DisposeWith(disposable);

        this.BindCommand(ViewModel, vm => vm.Start, v => v.StartButton, getStartClickOrigin())
            .DisposeWith(disposable);

        // These are read once when subscriptions are set up rather than bound, so later changes to
        // these view model values are not reflected here.
        SyncStatusIcon.Visibility = (ViewModel.SyncStatus == SyncStatus.Syncing).CollapseIfFalse();
        PublicFavoriteIcon.Visibility = ViewModel.IsPublic.CollapseIfFalse();
        RemoveFavoriteButton.Visibility = ViewModel.CanRemove.CollapseIfFalse();

        // Window.GetWindow returns null while the control is not inside a window, so the main
        // window is used instead. If neither exists, the edit dialog and shortcuts are skipped.
        var currentWindow = Window.GetWindow(this) ?? Application.Current?.MainWindow;
        if (currentWindow is null) return;

        ViewModel.OpenEditTimeEntryDialog
            .BindToView(currentWindow)
            .DisposeWith(disposable);

        setupKeyboardShortcuts(currentWindow, disposable);
    }

    private void setupKeyboardShortcuts(Window window, CompositeDisposable disposable)
    {
        // Pills from the eleventh onward get neither a tooltip nor a shortcut.
        if (Index >= maxKeyboardShortcutIndex)
            return;

        // The displayed number is the digit key: Index 0 shows 1, and Index 9 shows (9 + 1) % 10 =
        // 0, which matches Key.D0 in getKey.
        RootGrid.ToolTip = new ToolTip { Content = string.Format(Weldeza.Shared.Resources.FavoriteTooltip, (Index + 1) % maxKeyboardShortcutIndex) };

        // The shortcut is registered on the window, not on the pill, and is removed when the
        // activation's disposables are disposed.
        window.BindKeyboardShortcut(ViewModel.Start, getStartShortcutOrigin(), getKey(), ModifierKeys.Control)
            .DisposeWith(disposable);
    }

    private Key getKey()
    {
        // Other values throw. The Index guard in setupKeyboardShortcuts is what keeps indexes of
        // 10 and above from reaching this switch.
        return Index switch
        {
            0 => Key.D1,
            1 => Key.D2,
            2 => Key.D3,
            3 => Key.D4,
            4 => Key.D5,
            5 => Key.D6,
            6 => Key.D7,
            7 => Key.D8,
            8 => Key.D9,
            9 => Key.D0,
            _ => throw new NotSupportedException()
        };
    }

    /// <summary>
    /// IsPublic is read once, when the command is bound, and is emitted as a single-value
    /// observable.
    /// </summary>
    private IObservable<TimeEntryStartOrigin> getStartClickOrigin()
        => Observable.Return(ViewModel.IsPublic ? TimeEntryStartOrigin.PublicFavoriteClick : TimeEntryStartOrigin.FavoriteClick);

    private TimeEntryStartOrigin getStartShortcutOrigin()
        => ViewModel.IsPublic
            ? TimeEntryStartOrigin.PublicFavoriteShortcut
            : TimeEntryStartOrigin.FavoriteShortcut;
}
