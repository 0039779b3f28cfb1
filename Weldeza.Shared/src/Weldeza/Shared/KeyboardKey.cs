namespace Weldeza.Shared
{
    /// <summary>
    /// Keys usable in a hot key. Values equal those of WPF's Key, so the two convert by a cast.
    /// </summary>
    public enum KeyboardKey
    {
        None = 0,
        Back = 2,
        Tab = 3,
        Enter = 6,
        Pause = 7,
        Escape = 13,
        Space = 18, PageUp, PageDown, End, Home, Left, Up, Right, Down,
        Insert = 31, Delete,
        D0 = 34, D1, D2, D3, D4, D5, D6, D7, D8, D9,
        A = 44, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        NumPad0 = 74, NumPad1, NumPad2, NumPad3, NumPad4, NumPad5, NumPad6, NumPad7, NumPad8, NumPad9,
        Multiply, Add, Separator, Subtract, Decimal, Divide,
        F1 = 90, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        F13, F14, F15, F16, F17, F18, F19, F20, F21, F22, F23, F24,
        OemSemicolon = 140, OemPlus, OemComma, OemMinus, OemPeriod, OemQuestion, OemTilde
    }
}
