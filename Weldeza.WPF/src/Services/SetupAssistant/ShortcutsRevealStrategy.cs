/*
 * Lets the setup assistant reveal its Shortcuts item once the user has used a keyboard shortcut.
 * Every key press in the main window yields true when a non-modifier key is pressed while at least
 * one modifier is held, and false otherwise.
 */
using System;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using Weldeza.Core.Services.SetupAssistant;
using Weldeza.Shared.Models.SetupAssistant;

namespace Weldeza.WPF.Services.SetupAssistant
{
    public class ShortcutsRevealStrategy : ISetupItemRevealStrategy
    {
        public SetupAssistantItemType ItemType => SetupAssistantItemType.Shortcuts;

        public IObservable<bool> CanReveal { get; }

        public ShortcutsRevealStrategy()
        {
            // Application.Current.MainWindow is read at construction, so the main window must
            // already exist. PreviewKeyDown tunnels, so presses are seen before child controls
            // handle them.
            CanReveal = Application.Current.MainWindow.Events().PreviewKeyDown
                .Select(e =>
                {
                    // While Alt is held, WPF reports Key.System and puts the real key in
                    // SystemKey, so Alt+F is read here as F.
                    var key = e.Key == Key.System ? e.SystemKey : e.Key;

                    // A modifier pressed on its own yields false (Ctrl alone), while Ctrl+S yields
                    // true. Modifiers are read from the keyboard state at the time of the event.
                    return Keyboard.Modifiers != ModifierKeys.None
                           && key != Key.LWin && key != Key.RWin && key != Key.LeftCtrl && key != Key.RightCtrl && key != Key.LeftShift && key != Key.RightShift && key != Key.LeftAlt && key != Key.RightAlt;
                });
        }
    }
}
