/// <summary>
/// Turns an InputKey into the one-character string it types, using two lookup tables built on first
/// use: one for unshifted characters and one for shifted ones. The tables cover letters, digits,
/// common punctuation and space, indexed by the key's enum value. GetChar picks a table from the
/// shift and caps flags, with caps lock flipping shift for letters only. Keys with no entry come
/// back as an empty string.
/// </summary>
public class KeyChars {

	/// <summary>
	/// Each is built once by InitChars and left unchanged afterwards; any slot that is not set
	/// keeps the char value 0.
	/// </summary>
	private static char[] sKeyChars;
	private static char[] sShiftedChars;

	/// <summary>
	/// Both arrays are sized by _KeyCount, so every InputKey value has a slot, whether or not it
	/// has a character.
	/// </summary>
	private static void InitChars() {
		sKeyChars = new char[(int)InputKey._KeyCount];
		sShiftedChars = new char[(int)InputKey._KeyCount];

		sKeyChars[(int)InputKey.A] = 'a';
		sKeyChars[(int)InputKey.B] = 'b';
		sKeyChars[(int)InputKey.C] = 'c';
		sKeyChars[(int)InputKey.D] = 'd';
		sKeyChars[(int)InputKey.E] = 'e';
		sKeyChars[(int)InputKey.F] = 'f';
		sKeyChars[(int)InputKey.G] = 'g';
		sKeyChars[(int)InputKey.H] = 'h';
		sKeyChars[(int)InputKey.I] = 'i';
		sKeyChars[(int)InputKey.J] = 'j';
		sKeyChars[(int)InputKey.K] = 'k';
		sKeyChars[(int)InputKey.L] = 'l';
		sKeyChars[(int)InputKey.M] = 'm';
		sKeyChars[(int)InputKey.N] = 'n';
		sKeyChars[(int)InputKey.O] = 'o';
		sKeyChars[(int)InputKey.P] = 'p';
		sKeyChars[(int)InputKey.Q] = 'q';
		sKeyChars[(int)InputKey.R] = 'r';
		sKeyChars[(int)InputKey.S] = 's';
		sKeyChars[(int)InputKey.T] = 't';
		sKeyChars[(int)InputKey.U] = 'u';
		sKeyChars[(int)InputKey.V] = 'v';
		sKeyChars[(int)InputKey.W] = 'w';
		sKeyChars[(int)InputKey.X] = 'x';
		sKeyChars[(int)InputKey.Y] = 'y';
		sKeyChars[(int)InputKey.Z] = 'z';

		sKeyChars[(int)InputKey.One] = '1';
		sKeyChars[(int)InputKey.Two] = '2';
		sKeyChars[(int)InputKey.Three] = '3';
		sKeyChars[(int)InputKey.Four] = '4';
		sKeyChars[(int)InputKey.Five] = '5';
		sKeyChars[(int)InputKey.Six] = '6';
		sKeyChars[(int)InputKey.Seven] = '7';
		sKeyChars[(int)InputKey.Eight] = '8';
		sKeyChars[(int)InputKey.Nine] = '9';
		sKeyChars[(int)InputKey.Zero] = '0';

		sKeyChars[(int)InputKey.Tilda] = '`';
		sKeyChars[(int)InputKey.Minus] = '-';
		sKeyChars[(int)InputKey.Equals] = '=';
		sKeyChars[(int)InputKey.OpenSquareBracket] = '[';
		sKeyChars[(int)InputKey.ClosedSquareBracket] = ']';
		sKeyChars[(int)InputKey.Semicolon] = ';';
		sKeyChars[(int)InputKey.Quote] = '\'';
		sKeyChars[(int)InputKey.Backslash] = '\\';
		sKeyChars[(int)InputKey.Comma] = ',';
		sKeyChars[(int)InputKey.Dot] = '.';
		sKeyChars[(int)InputKey.Slash] = '/';
		sKeyChars[(int)InputKey.Space] = ' ';

		sShiftedChars[(int)InputKey.A] = 'A';
		sShiftedChars[(int)InputKey.B] = 'B';
		sShiftedChars[(int)InputKey.C] = 'C';
		sShiftedChars[(int)InputKey.D] = 'D';
		sShiftedChars[(int)InputKey.E] = 'E';
		sShiftedChars[(int)InputKey.F] = 'F';
		sShiftedChars[(int)InputKey.G] = 'G';
		sShiftedChars[(int)InputKey.H] = 'H';
		sShiftedChars[(int)InputKey.I] = 'I';
		sShiftedChars[(int)InputKey.J] = 'J';
		sShiftedChars[(int)InputKey.K] = 'K';
		sShiftedChars[(int)InputKey.L] = 'L';
		sShiftedChars[(int)InputKey.M] = 'M';
		sShiftedChars[(int)InputKey.N] = 'N';
		sShiftedChars[(int)InputKey.O] = 'O';
		sShiftedChars[(int)InputKey.P] = 'P';
		sShiftedChars[(int)InputKey.Q] = 'Q';
		sShiftedChars[(int)InputKey.R] = 'R';
		sShiftedChars[(int)InputKey.S] = 'S';
		sShiftedChars[(int)InputKey.T] = 'T';
		sShiftedChars[(int)InputKey.U] = 'U';
		sShiftedChars[(int)InputKey.V] = 'V';
		sShiftedChars[(int)InputKey.W] = 'W';
		sShiftedChars[(int)InputKey.X] = 'X';
		sShiftedChars[(int)InputKey.Y] = 'Y';
		sShiftedChars[(int)InputKey.Z] = 'Z';

		// Digits shift to the symbols of a US-style layout, with One giving '!' and Zero giving
		// ')'.
		sShiftedChars[(int)InputKey.One] = '!';
		sShiftedChars[(int)InputKey.Two] = '@';
		sShiftedChars[(int)InputKey.Three] = '#';
		sShiftedChars[(int)InputKey.Four] = '$';
		sShiftedChars[(int)InputKey.Five] = '%';
		sShiftedChars[(int)InputKey.Six] = '^';
		sShiftedChars[(int)InputKey.Seven] = '&';
		sShiftedChars[(int)InputKey.Eight] = '*';
		sShiftedChars[(int)InputKey.Nine] = '(';
		sShiftedChars[(int)InputKey.Zero] = ')';

		sShiftedChars[(int)InputKey.Tilda] = '~';
		sShiftedChars[(int)InputKey.Minus] = '_';
		sShiftedChars[(int)InputKey.Equals] = '+';
		sShiftedChars[(int)InputKey.OpenSquareBracket] = '{';
		sShiftedChars[(int)InputKey.ClosedSquareBracket] = '}';
		sShiftedChars[(int)InputKey.Semicolon] = ':';
		sShiftedChars[(int)InputKey.Quote] = '"';
		sShiftedChars[(int)InputKey.Backslash] = '|';
		sShiftedChars[(int)InputKey.Comma] = '<';
		sShiftedChars[(int)InputKey.Dot] = '>';
		sShiftedChars[(int)InputKey.Slash] = '?';
		// Space has the same entry in both tables, so shift has no effect on it.
		sShiftedChars[(int)InputKey.Space] = ' ';
	}

	public static string GetChar(InputKey keyCode, bool shift, bool caps) {
		// Checking sKeyChars alone is enough, because InitChars fills both arrays in one call.
		if(sKeyChars == null)
			InitChars();

		//Convert key to char
		int keyIndex = (int)keyCode;
		string res = string.Empty;
		// Indices outside 0 to 255 return the empty string without reading the tables.
		if((keyIndex >= 0) && (keyIndex <= 255)) {
			char c = sKeyChars[keyIndex];
			char s = sShiftedChars[keyIndex];
			// Caps lock inverts shift only when the unshifted character is a lowercase letter: A
			// with shift and caps gives 'a', while One with caps alone still gives '1'.
			shift = ((c >= 'a') && (c <= 'z')) && (caps) ? ! shift : shift;
			c = (shift) ? s : c;
			// A zero slot means the key has no character, so it yields the empty string instead of
			// a NUL character.
			res = (c != 0) ? c.ToString() : res;
		}
		return res;
	}
}
