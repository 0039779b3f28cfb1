/*
 * Builds the cogwheel menu items, fills each registered MenuFlyout or ContextMenu with them, and
 * binds their commands and the main keyboard shortcuts to one CogwheelMenuViewModel. It also opens
 * and reopens the mini timer window. A single instance is created through Setup and reached via
 * Instance. Menus can be created before the view model exists, because SetViewModel later pushes
 * it into every stored menu's items as DataContext. SetViewModel must run before SetTimerViewModel
 * or BindKeyboardShortcuts, since both dereference it. Dispose releases every shortcut binding
 * made through BindKeyboardShortcuts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using ModernWpf.Controls;
using Weldeza.Core.Analytics;
using Weldeza.Core.Desktop.UI;
using Weldeza.Core.Desktop.UI.ViewModels;
using Weldeza.Shared;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Models.Analytics;
using Weldeza.WPF.Extensions;
using Weldeza.WPF.Windows;
using Application = System.Windows.Application;
using MenuFlyout = ModernWpf.Controls.MenuFlyout;

namespace Weldeza.WPF.Controllers;

using Resources = Weldeza.Shared.Resources;

public partial class CogWheelMenuController : IDisposable
{
    private readonly Func<string, object?> getResource;

    private readonly RelayCommand<bool> quitCommand;

    private readonly Window containerWindow;

    /// <summary>
    /// Every menu passed to CreateMenu is kept here so that SetViewModel can later re-point the
    /// DataContext of its items.
    /// </summary>
    private readonly List<Either<MenuFlyout, ContextMenu>> menus = new();

    /// <summary>
    /// Owns one CompositeDisposable per BindKeyboardShortcuts call, so disposing this releases
    /// every window's shortcuts at once.
    /// </summary>
    private readonly CompositeDisposable disposable = new();

    private CogwheelMenuViewModel viewModel;

    private TimerViewModel timerViewModel;

    private IWindowFor<MiniTimerViewModel> miniTimerWindow;

    private bool isDisposed;

    /// <summary>
    /// Replaced on each Setup call; the constructor is private, so Setup is the only way to create
    /// an instance.
    /// </summary>
    public static CogWheelMenuController Instance { get; private set; }

    private CogWheelMenuController(Func<string, object?> getResource, Window containerWindow, RelayCommand<bool> quitCommand)
    {
        this.getResource = getResource;
        this.containerWindow = containerWindow;
        this.quitCommand = quitCommand;
    }

    public static CogWheelMenuController Setup(Func<string, object?> getResource, Window containerWindow, RelayCommand<bool> quitCommand)
    {
        Instance = new CogWheelMenuController(getResource, containerWindow, quitCommand);
        return Instance;
    }

    public void CreateMenu(Either<MenuFlyout, ContextMenu> menu)
    {
        // Registered before filling, so a later SetViewModel reaches this menu's items too.
        menus.Add(menu);

        var itemsCollection = getItemsCollection(menu);

        // The iterator builds fresh elements on each call, so every menu gets its own item
        // instances. A WPF element can have only one parent, so sharing them would fail. viewModel
        // may still be null here; SetViewModel fills it in later.
        GenerateCogwheelMenuItems(getResource, quitCommand)
            .ForEach(item =>
            {
                item.DataContext = viewModel;
                itemsCollection.Add(item);
            });
    }

    public void SetViewModel(CogwheelMenuViewModel viewModel)
    {
        this.viewModel = viewModel;
        // Passes on the timer view model stored so far, which is null if SetTimerViewModel has not
        // run yet.
        this.viewModel.SetTimerViewModel(timerViewModel);

        setupBindings(viewModel);

        // Only top-level items are reassigned. Entries nested under the Apps item inherit
        // DataContext from their parent MenuItem.
        menus
            .SelectMany(menu => getItemsCollection(menu).OfType<FrameworkElement>())
            .ForEach(item => item.DataContext = viewModel);
    }

    public void SetTimerViewModel(TimerViewModel timerViewModel)
    {
        this.timerViewModel = timerViewModel;
        // Dereferences viewModel, so this throws if SetViewModel has not run first.
        viewModel.SetTimerViewModel(timerViewModel);
    }

    /// <summary>
    /// Uses viewModel, so SetViewModel must have run before this. The bindings are tied to the
    /// shared disposable, so all shortcuts are released together on Dispose, and to the returned
    /// one, which releases only these (for a window that rebinds to the next view model).
    /// </summary>
    public IDisposable BindKeyboardShortcuts(Window window)
    {
        var shortcuts = new CompositeDisposable().DisposeWith(disposable);

        // The shortcut passes a keyboard origin, whereas the matching menu item passes TaskbarNew.
        // The same command thus receives different parameters depending on the trigger.
        window
            .BindKeyboardShortcut(viewModel.New, TimeEntryStartOrigin.KeyboardShortcutNew, Key.N, ModifierKeys.Control)
            .DisposeWith(shortcuts);

        window
            .BindKeyboardShortcut(viewModel.Stop, TimeEntryStopOrigin.Keyboard, Key.S, ModifierKeys.Control)
            .DisposeWith(shortcuts);

        window
            .BindKeyboardShortcut(viewModel.Continue, ContinueTimeEntryMode.KeyboardShortcutContinue, Key.O, ModifierKeys.Control)
            .DisposeWith(shortcuts);

        // F5 and Ctrl+R both reach ForceSync, each with its own origin value.
        window
            .BindKeyboardShortcut(viewModel.ForceSync, ManualForceSyncOrigin.F5Shortcut, Key.F5, ModifierKeys.None)
            .DisposeWith(shortcuts);

        window
            .BindKeyboardShortcut(viewModel.ForceSync, ManualForceSyncOrigin.CtrlRShortcut, Key.R, ModifierKeys.Control)
            .DisposeWith(shortcuts);

        // Passes true here, while the Preferences menu item passes false.
        window
            .BindKeyboardShortcut(viewModel.OpenPreferences, true, Key.OemComma, ModifierKeys.Control)
            .DisposeWith(shortcuts);

        window
            .BindKeyboardShortcut(viewModel.SwitchMode, true, Key.D, ModifierKeys.Control)
            .DisposeWith(shortcuts);

        window
            .BindKeyboardShortcut(viewModel.SwitchMiniTimerMode, Key.M, ModifierKeys.Control)
            .DisposeWith(shortcuts);

        return shortcuts;
    }

    private void switchMiniTimerMode(MiniTimerViewModel vm)
    {
        // Closes any current mini timer window first, so at most one stays open. A null vm
        // therefore just closes it and clears the field.
        miniTimerWindow?.Close();
        miniTimerWindow = vm?.OpenWindowOnTop();
    }

    public void RecreateMiniTimer()
    {
        // Does nothing when no mini timer window is open; otherwise it reopens the window with the
        // same view model.
        var vm = miniTimerWindow?.ViewModel;
        if (vm is null)
            return;

        switchMiniTimerMode(vm);
    }

    /// <summary>
    /// Both menu kinds expose their items as an ItemCollection, so the rest of the class can treat
    /// them alike.
    /// </summary>
    private ItemCollection getItemsCollection(Either<MenuFlyout, ContextMenu> menu)
        => menu.Match(
            f => f.Items,
            cm => cm.Items);

    public static IEnumerable<FrameworkElement> GenerateCogwheelMenuItems(Func<string, object?> getResource, RelayCommand<bool> quitCommand)
    {
        // Command names are binding paths resolved against the item's DataContext, the
        // CogwheelMenuViewModel. The last argument becomes the CommandParameter.
        yield return menu(Resources.New, "New", "Ctrl + N", "Weldeza.NewIcon", TimeEntryStartOrigin.TaskbarNew);
        yield return menu(Resources.Continue, "Continue", "Ctrl + O", "Weldeza.ContinueIcon", ContinueTimeEntryMode.TaskbarContinue);
        yield return menu(Resources.Stop, "Stop", "Ctrl + S", "Weldeza.StopIcon", TimeEntryStopOrigin.TaskbarButton);
        yield return new Separator();

        yield return menu(Resources.Sync, "ForceSync", "F5", "Weldeza.SyncIcon", ManualForceSyncOrigin.Menu);
        // No input gesture text is given, so nothing is shown on the right of this entry.
        yield return menu(Resources.Reports, "OpenReports", iconPath: "Weldeza.ReportsIcon");
        yield return menu(Resources.Preferences, "OpenPreferences", "Ctrl + ,", "Weldeza.PreferencesIcon", false);
        yield return menu(Resources.ExportImport, "OpenExportImport", iconPath: "Weldeza.ExportImport");
        yield return menuWithCheckMark(Resources.UseManualMode, nameof(CogwheelMenuViewModel.IsManualMode), "SwitchMode", "Ctrl + D");
        yield return menuWithCheckMark(Resources.UseMiniTimer, nameof(CogwheelMenuViewModel.IsMiniTimerUsed), "SwitchMiniTimerMode", "Ctrl + M");
        yield return new Separator();

        yield return appsMenu();
        yield return new Separator();
        yield return menu(Resources.SendFeedback, "OpenFeedback", iconPath: "Weldeza.FeedbackIcon");
        yield return menu(Resources.CheckForUpdates, "CheckForUpdates", iconPath: "Weldeza.CheckForUpdatesIcon");

        yield return logoutMenu();
        yield return quitMenu();

        MenuItem menu(
            string header,
            string? commandName = null,
            string? inputGestureText = null,
            string? iconPath = null,
            object? commandParameter = null)
        {
            // An item without a command name is created disabled. For example, the "Desktop app
            // (Current)" entry has a null command and stays greyed out.
            var item = new MenuItem
            {
                Header = header,
                InputGestureText = inputGestureText,
                Icon = iconPath is not null ? getResource(iconPath) : null,
                IsEnabled = commandName is not null,
                CommandParameter = commandParameter
            };
            if (commandName is not null)
                item.SetBinding(MenuItem.CommandProperty, new Binding(commandName));
            return item;
        }

        MenuItem logoutMenu()
        {
            var item = menu(Resources.LogOut, "LogOut", iconPath: "Weldeza.LogoutIcon");
            // The Email binding replaces the gesture text, so the account email appears in that
            // slot and also as the tooltip.
            var emailBinding = new Binding(nameof(CogwheelMenuViewModel.Email));
            item.SetBinding(MenuItem.InputGestureTextProperty, emailBinding);
            item.SetBinding(FrameworkElement.ToolTipProperty, emailBinding);
            return item;
        }

        MenuItem quitMenu()
        {
            // No command name is given, so menu() disables the item. The Command is set directly
            // instead, and the item is then re-enabled.
            var item = menu(Resources.Quit, inputGestureText: "Ctrl + Q", iconPath: "Weldeza.QuitIcon");
            // The quit command receives false as its parameter. The "Ctrl + Q" text is display
            // only; BindKeyboardShortcuts binds no Q key.
            item.Command = quitCommand;
            item.CommandParameter = false;
            item.IsEnabled = true;
            return item;
        }

        MenuItem appsMenu()
        {
            // Created without a command, so menu() disables it. It is re-enabled so that its
            // submenu can open.
            var item = menu(Resources.Apps, commandName: null, inputGestureText: null, iconPath: "Weldeza.AppsIcon");
            item.IsEnabled = true;
            item.Margin = new Thickness(4, 0, 0, 0);
            // Replaces the plain text header with a panel holding the text and a small dot.
            item.Header = Apps();
            var desktopAppItem = menu(Resources.DesktopApp, null, $"({Resources.Current})", "Weldeza.DesktopAppIcon");
            var webAppItem = menu(Resources.WebApp, nameof(CogwheelMenuViewModel.OpenWebApp), "↗", "Weldeza.WebAppIcon");
            var mobileAppsItem = menu(Resources.MobileApps, nameof(CogwheelMenuViewModel.OpenMobileApps), "↗", "Weldeza.MobileAppsIcon");
            var planAppsItem = menu(Resources.PlanApp, nameof(CogwheelMenuViewModel.OpenPlanApp), "↗", "Weldeza.PlanAppIcon");

            item.Items.Add(desktopAppItem);
            item.Items.Add(webAppItem);
            item.Items.Add(mobileAppsItem);
            item.Items.Add(new Separator());
            item.Items.Add(planAppsItem);

            return item;
        }

        static StackPanel Apps()
        {
            // TryFindResource returns null when the brush key is missing; the cast then yields
            // null and the dot is unfilled.
            var notificationIcon =
                new Ellipse
                {
                    Width = 4,
                    Height = 4,
                    Fill = (SolidColorBrush) Application.Current.TryFindResource("Brush.Error"),
                    Margin = new Thickness(6, 4, 0, 0)
                };
            // The dot is visible while AppsMenuHasNotBeenVisited is true and collapsed once it
            // turns false.
            notificationIcon.SetBinding(
                UIElement.VisibilityProperty,
                new Binding(nameof(CogwheelMenuViewModel.AppsMenuHasNotBeenVisited))
                {
                    Converter = new BooleanToVisibilityConverter(),
                    Mode = BindingMode.OneWay
                });

            var text = new TextBlock
            {
                Text = Resources.Apps,
                VerticalAlignment = VerticalAlignment.Center
            };

            var stackPanel = new StackPanel {Orientation = System.Windows.Controls.Orientation.Horizontal};
            stackPanel.Children.Add(text);
            stackPanel.Children.Add(notificationIcon);

            return stackPanel;
        }

        MenuItem menuWithCheckMark(string header, string isCheckedPropertyName, string? commandName = null, string? inputGestureText = null, object? commandParameter = null)
        {
            // Check-mark items carry no icon, so null is passed for the icon path.
            var item = menu(header, commandName, inputGestureText, null, commandParameter);

            item.IsCheckable = true;

            // The check mark mirrors the view model property, while the bound command performs the
            // actual switch.
            var isCheckedBinding = new Binding(isCheckedPropertyName) { Mode = BindingMode.OneWay };
            item.SetBinding(MenuItem.IsCheckedProperty, isCheckedBinding);

            return item;
        }
    }

    protected virtual void Dispose(bool isDisposing)
    {
        // The flag makes repeated Dispose calls harmless.
        if (!isDisposed)
        {
            if (isDisposing)
            {
                // Disposes every shortcut composite created by BindKeyboardShortcuts, including
                // ones that their windows have already released.
                disposable.Dispose();
            }

            isDisposed = true;
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}
