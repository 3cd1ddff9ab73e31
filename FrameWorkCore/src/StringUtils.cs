/*
 * Provides ASCII-only character classification and string helpers. The string checks apply the
 * character checks to every character, so an empty string passes them. IsValueInUnits checks for a
 * number followed by letters. The substring helpers cut at the first occurrence of a delimiter and
 * return null when it is missing.
 */
using System;

public class StringUtils
{
    /// <summary>
    /// Only ASCII '0' to '9' match, not other Unicode digits.
    /// </summary>
    public static bool IsNumeric(char c)
    {
        return (c >= '0') && (c <= '9');
    }

    public static bool IsAlphabetic(char c)
    {
        return (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z');
    }

    public static bool IsAlphaNumeric(char c)
    {
        return IsAlphabetic(c) || IsNumeric(c);
    }

    public static bool IsNumeric(string s)
    {
        foreach (var c in s)
            if (!IsNumeric(c)) return false;

        return true;
    }

    public static bool IsAlphabetic(string s)
    {
        foreach (var c in s)
            if (!IsAlphabetic(c)) return false;

        return true;
    }

    public static bool IsAlphaNumeric(string s)
    {
        foreach (var c in s)
            if (!IsAlphaNumeric(c)) return false;

        return true;
    }

    // Checks the string is of the type "XXXunits" although the number part can also be "XX.YYY" or any other value for which
    // we can only determine the overall structure, but not check whether o nly one floating point or decimal place is present
    public static bool IsValueInUnits(string s, char comma)
    {
        int commaPos = -1;
        // Starting at Length means "no units", so a plain number such as "12" gets Substring(2) ==
        // "", which IsAlphabetic accepts.
        int unitsStart = s.Length;

        for (int i = 0; i < s.Length; ++i)
        {
            var c = s[i];
            if (c == comma)
            {
                // A second separator in the number part rejects the string.
                if (commaPos >= 0) return false;
                commaPos = i;
                continue;
            }

            if (IsNumeric(c)) continue;
            else unitsStart = i;

            break;
        }

        // This rejects an empty number part, a leading separator and a trailing separator. With
        // '.', "12.5px" passes (commaPos 2, unitsStart 4), while ".5px" and "12.px" fail.
        if (unitsStart == 0 || commaPos == 0 || commaPos == unitsStart - 1) return false;
        return IsAlphabetic(s.Substring(unitsStart));
    }

    public static int CountLeadingNumbers(string s)
    {
        int count = 0;

        foreach (var c in s)
        {
            if (!IsNumeric(c))
                break;
            ++count;
        }

        return count;
    }

    public static int CountCharOccurence(string s, char c)
    {
        int count = 0;

        foreach (var cc in s)
            if (cc == c) ++count;

        return count;
    }

    public static string SubStringFromChar(string s, char c, bool includeTagChar)
    {
        var pos = s.IndexOf(c);

        if (pos >= 0)
        {
            // Skipping past the tag turns "a=b" with '=' into "b", or into "=b" when the tag is
            // included.
            if (!includeTagChar) ++pos;
            return s.Substring(pos);
        }

        return null;
    }

    public static string SubStringToChar(string s, char c, bool includeTagChar = false)
    {
        var pos = s.IndexOf(c);

        if (pos >= 0)
        {
            // When the tag is at index 0 and excluded, pos becomes -1 and the result is the empty
            // string.
            if (!includeTagChar) --pos;
            return s.Substring(0, pos + 1);
        }

        return null;
    }

    public static string SubStringFromCharToChar(string s, char c1, char c2, bool includeTagChars = false)
    {
        var pos1 = s.IndexOf(c1);
        var pos2 = s.IndexOf(c2);

        // The first occurrence of each char is used. Identical chars give pos2 == pos1, and a c2
        // that appears only before c1 fails the order check, so both return null.
        if (pos1 >= 0 && pos2 >= 0 && pos2 > pos1)
        {
            if (!includeTagChars) { ++pos1; --pos2; }
            // "f(x)" with '(' and ')' gives "x". The adjacent pair "()" gives a length of 0 and so
            // the empty string.
            return s.Substring(pos1, pos2 - pos1 + 1);
        }

        return null;
    }
}
