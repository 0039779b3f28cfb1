using System;

namespace Weldeza.Shared
{
    /// <summary>
    /// Modifier keys; values equal those of WPF's ModifierKeys.
    /// </summary>
    [Flags]
    public enum KeyModifier
    {
        None = 0,
        Alt = 1,
        Control = 2,
        Shift = 4,
        Windows = 8
    }
}
