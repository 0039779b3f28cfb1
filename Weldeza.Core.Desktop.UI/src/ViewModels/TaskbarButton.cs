/*
 * Holds one taskbar button's label, enabled state, icon name and command.
 */
using System.Windows.Input;

namespace Weldeza.Core.Desktop.UI.ViewModels;

public record TaskbarButton(string Description, bool IsEnabled, string IconName, ICommand Command);
