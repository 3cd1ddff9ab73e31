using System;


/// <summary>
/// Loc class: On top of JsonRead, this class already looks up all languages, saves which language to user profile, 
/// and has a function to find a translation for a key in the current language.
/// </summary>
public sealed class Loc: JsonRead {

	public static Loc Get { get; private set; }


	internal static void Init() {
		// Get stays null until Init runs, so L and Localize throw if called earlier.
		Get = new Loc();
	}


	//current language
	public string Lang { get; private set; } = "en";

	internal bool LocalizationLock { private get; set; } // for debugging

	/// <summary>
	/// Row 0 maps language codes to row numbers; translations start at row 1, which is also the
	/// fallback language.
	/// </summary>
	int mLangIndex = 1;


	//private!
	Loc() {
		LoadInternal("loc.json", false);
	}


	public void NextLang() {
		if (mJsonData is not null) {
			// Assumes row 0 holds one entry per language, so its entry count equals the highest
			// language index; e.g. 3 entries wrap index 3 back to 1.
			int langCount = mJsonData[0].Count;
			int newIndex = mLangIndex == langCount ? 1 : mLangIndex + 1;
			foreach (var kvp in mJsonData[0]) {
				// Every value in row 0 must be a whole JSON number (long), or the unboxing cast
				// throws.
				if ((long)kvp.Value == newIndex) {
					SetLanguage(kvp.Key);
					break;
				}
			}
		}
	}


	// get index from lang code (search in first JSON element)
	public bool SetLanguage(string lang) {
		int newLangIndex = IntForKey(0, lang, -1);
		// Index 0 is excluded because row 0 is the language table, not translations.
		if (newLangIndex > 0 && newLangIndex < Count) {
			Lang = lang;
			mLangIndex = newLangIndex;
			// Persisted on every successful switch, including from NextLang.
			UserProfile.Get.SetValue("lang", lang);
			return true;
		}
		return false;
	}


	/// <summary>
	/// Find Translation for specified key. Returns the key itself, if translation is not found.
	/// </summary>
	/// <returns>Translated string.</returns>
	/// <param name="key">Look-up ID (string).</param>
	static public string L(string key) {
		return Get.Localize(key);
	}


	/// <summary>
	/// Find Translation for specified key. Returns the key itself, if translation is not found.
	/// </summary>
	/// <returns>Translated string.</returns>
	/// <param name="key">Look-up ID (string).</param>
	public string Localize(string key) {
		if (LocalizationLock)
			return key;

		// Key format: "^name_suffix&var". The variable part is split off first, so an '_' or '^'
		// inside it is kept as is.
		int startOfVariable = key.IndexOf('&');
		// A marker at position 0 is not treated as a separator, so "&x" is looked up whole.
		string variableText = startOfVariable > 0 ? key.Substring(startOfVariable + 1) : null;
		key = startOfVariable > 0 ? key.Substring(0, startOfVariable) : key;

		bool allCaps = key.Length > 0 && key[0] == '^';
		if (allCaps)
			key = key.Substring(1);

		int startOfSuffix = key.IndexOf('_');
		string suffix = null;
		// Only the first '_' splits, e.g. "ok_a_b" looks up "ok" and appends "a_b" unchanged.
		if (startOfSuffix > 0) {
			suffix = key.Substring(startOfSuffix + 1);
			key = key.Substring(0, startOfSuffix);
		}
		
		string s = StringForKey(mLangIndex, key, null);
		if (s is null) {
			// Missing translations fall back to language row 1 before falling back to the key
			// itself.
			if (mLangIndex > 1) // if current lang isn't the first language, fall back to the first one
				s = StringForKey(1, key, null);
		}

		// An untranslated key is returned without upper-casing even when '^' was given.
		s = s is null ? key : allCaps ? s.ToUpper() : s;
		// Every '%' in the translation is replaced by the variable text.
		s = variableText is null ? s : s.Replace("%", variableText);

		return suffix is null ? s : s + suffix;
	}


}
