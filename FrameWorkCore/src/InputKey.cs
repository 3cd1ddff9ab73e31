/// <summary>
/// Engine key codes. UNKNOWN (also None) is 0 and means "no key"; the number keys and the
/// bracket, tilde and period keys carry two names each, one used by the PC key map and one by
/// KeyChars, for the same value. _KeyCount stays last: key arrays are sized by it.
/// </summary>
public enum InputKey
{
    UNKNOWN = 0,
    None = UNKNOWN,

    A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,

    N0, N1, N2, N3, N4, N5, N6, N7, N8, N9,
    Zero = N0, One = N1, Two = N2, Three = N3, Four = N4, Five = N5, Six = N6, Seven = N7, Eight = N8, Nine = N9,

    F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,

    Accent, Minus, Equals, LBracket, RBracket, Semicolon, Quote, Backslash, Comma, Period, Slash,
    Tilda = Accent, OpenSquareBracket = LBracket, ClosedSquareBracket = RBracket, Dot = Period,

    Space = Slash + 1, Escape, Backspace, Tab, Enter, CapsLock, Shift, Ctrl,
    Up, Left, Down, Right, Insert, Delete, Home, End, PgUp, PgDown,

    _KeyCount
}
