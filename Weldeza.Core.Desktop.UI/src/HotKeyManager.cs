using System.Collections.Generic;
using Weldeza.Shared;

namespace Weldeza.Core.Desktop.UI
{
    /// <summary>
    /// Key combinations the app's own keyboard shortcuts use, with what each does; a global hot
    /// key may not take one of them.
    /// </summary>
    public static class HotKeyManager
    {
        public static IReadOnlyDictionary<HotKey, string> ReservedHotKeys { get; } = new Dictionary<HotKey, string>
        {
            [new HotKey(KeyboardKey.N, KeyModifier.Control)] = Resources.New,
            [new HotKey(KeyboardKey.S, KeyModifier.Control)] = Resources.Stop,
            [new HotKey(KeyboardKey.O, KeyModifier.Control)] = Resources.Continue,
            [new HotKey(KeyboardKey.E, KeyModifier.Control)] = Resources.Edit,
            [new HotKey(KeyboardKey.D, KeyModifier.Control)] = Resources.UseManualMode,
            [new HotKey(KeyboardKey.M, KeyModifier.Control)] = Resources.UseMiniTimer,
            [new HotKey(KeyboardKey.OemComma, KeyModifier.Control)] = Resources.Preferences,
            [new HotKey(KeyboardKey.R, KeyModifier.Control)] = Resources.Sync,
            [new HotKey(KeyboardKey.F5, KeyModifier.None)] = Resources.Sync,
            [new HotKey(KeyboardKey.Q, KeyModifier.Control)] = Resources.Quit,
        };
    }
}
