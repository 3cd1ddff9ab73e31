using System;
using System.IO;
using System.Collections.Generic;
using Newtonsoft.Json;


/// <summary>
/// Serializable class to read from JSON file.
/// The JSON is expected to be a list of one or multiple dictionaries.
/// </summary>
public class JsonRead {

	protected List<Dictionary<string, object>> mJsonData; //list of all dictionaries


	//===== static initializers =====


	/// <summary>
	/// Creates json-reader object for given file.
	/// </summary>
	/// <param name="fileName">File name and path.</param>
	/// <returns>Json-reader object.</returns>
	public static JsonRead GetJsonRead(string fileName) {
		// The constructor is implicit and leaves mJsonData null until LoadInternal runs; a failed
		// load returns null, never a half-filled reader.
		JsonRead jsonRead = new JsonRead();
		// Reads from the non-user location (fromUserStorage false), unlike JsonReadWrite.Load.
		if (!jsonRead.LoadInternal(fileName, false))
			return null;
		return jsonRead;
	}


	//===== JSON access =====


	public int Count { // returns number of dictionaries, ie rows, in JSON data (not just for this key)
		get {
			// Null after a failed load, so every accessor treats it as zero rows.
			if (mJsonData is null)
				return 0;
			return mJsonData.Count;
		}
	}


	/// <summary>
	/// Returns the string value for a specified key under a specified index/row/dictionary.
	/// If key isn't found or value isn't a string, "" is returned.
	/// </summary>
	/// <param name="index">Index of dictionary.</param>
	/// <param name="key">Key for which string value will be searched.</param>
	public string StringForKey(int index, string key) {
		return StringForKey(index, key, string.Empty);
	}


	/// <summary>
	/// Returns the string value for a specified key under a specified index/row/dictionary.
	/// If key isn't found or value isn't a string, specified default value is returned.
	/// </summary>
	/// <param name="index">Index of dictionary.</param>
	/// <param name="key">Key for which string value will be searched.</param>
	/// <param name="defaultValue">Default string returned if key is not found.</param>
	public string StringForKey(int index, string key, string defaultValue) {
		// A present key whose value is a number or bool still yields the default, so a JSON 5 does
		// not come back as "5".
		if (ValueForKey(index, key) is string value)
			return value;
		return defaultValue;

	}


	/// <summary>
	/// Returns the int value for a specified key under a specified index/row/dictionary.
	/// If key isn't found or value isn't an int, -1 is returned.
	/// </summary>
	/// <param name="index">Index of dictionary.</param>
	/// <param name="key">Key for which int value will be searched.</param>
	public int IntForKey(int index, string key) {
		return IntForKey(index, key, -1);
	}


	/// <summary>
	/// Returns the int value for a specified key under a specified index/row/dictionary.
	/// If key isn't found or value isn't an int, default value is returned.
	/// </summary>
	/// <param name="index">Index of dictionary.</param>
	/// <param name="key">Key for which int value will be searched.</param>
	public int IntForKey(int index, string key, int defaultValue) {
		object val = ValueForKey(index, key);
		if (val is int)
			return (int)val;
		// Json.NET parses whole JSON numbers as long, so this branch is the one normally taken for
		// file data; the cast drops high bits, e.g. 4294967297 becomes 1.
		if (val is long)
			return (int)(long)val;
		return defaultValue;
	}


	/// <summary>
	/// Returns the float value for a specified key under a specified index/row/dictionary.
	/// If key isn't found or value isn't a float, -1 is returned.
	/// </summary>
	/// <param name="index">Index of dictionary.</param>
	/// <param name="key">Key for which float value will be searched.</param>
	public float FloatForKey(int index, string key) {
		return FloatForKey(index, key, -1f);
	}


	/// <summary>
	/// Returns the float value for a specified key under a specified index/row/dictionary.
	/// If key isn't found or value isn't a float, default value is returned.
	/// </summary>
	/// <param name="index">Index of dictionary.</param>
	/// <param name="key">Key for which float value will be searched.</param>
	public float FloatForKey(int index, string key, float defaultValue) {
		object val = ValueForKey(index, key);
		if (val is float)
			return (float)val;
		// Json.NET parses fractional JSON numbers as double, so this is the usual path for values
		// like 0.5.
		if (val is double)
			return (float)(double)val;
		// Whole numbers count as floats, so a JSON 3 yields 3f rather than the default.
		if (val is int)
			return (int)val;
		if (val is long)
			return (long)val;
		return defaultValue;
	}


	/// <summary>
	/// Returns the bool value for a specified key under a specified index/row/dictionary.
	/// If key isn't found or value isn't a bool, false is returned.
	/// </summary>
	/// <param name="index">Index of dictionary.</param>
	/// <param name="key">Key for which bool value will be searched.</param>
	public bool BoolForKey(int index, string key) {
		return BoolForKey(index, key, false);
	}


	/// <summary>
	/// Returns the bool value for a specified key under a specified index/row/dictionary.
	/// If key isn't found or value isn't a bool, default value is returned.
	/// </summary>
	/// <param name="index">Index of dictionary.</param>
	/// <param name="key">Key for which bool value will be searched.</param>
	public bool BoolForKey(int index, string key, bool defaultValue) {
		object val = ValueForKey(index, key);
		if (val is bool)
			return (bool)val;
		// Only the exact lowercase "true" is true; "True" or "1" yields false, not the default.
		if (val is string)
			return ((string)val).Equals("true");
		return defaultValue;
	}


	/// <summary>
	/// Returns copy of complete dictionary for a specified index/row.
	/// Note that the dictionary is not removed from list of dictionaries.
	/// </summary>
	/// <returns>Dictionary containing all key-value pairs.</returns>
	/// <param name="index">Index of dictionary.</param>
	public Dictionary<string, object> DictionaryAtIndex(int index) {
		// Returns null rather than throwing for any index outside 0..Count-1 or when nothing is
		// loaded.
		if (mJsonData is null || index < 0 || index >= mJsonData.Count)
			return null;
		// Shallow copy: adding or removing keys does not touch the stored row, but the value
		// objects are shared.
		return new Dictionary<string, object>(mJsonData[index]);
	}


	/// <summary>
	/// Returns lowest index of dictionary that has the specified key and string value at that key.
	/// If not found, -1 is returned.
	/// </summary>
	/// <param name="key">Key of key/value pair for which index should be found.</param>
	/// <param name="keyValue">Value of key/value pair for which index should be found.</param>
	public int IndexForKeyValue(string key, string keyValue) {
		int n = Count;
		for (int i = 0; i < n; ++i) {
			// StringForKey returns "" for rows lacking the key, so searching for "" matches the
			// first such row.
			if (StringForKey(i, key).Equals(keyValue))
				return i;
		}
		return -1;
	}


	/// <summary>
	/// Returns whether a specific key exists at a specific index.
	/// </summary>
	/// <param name="index">Index of dictionary.</param>
	/// <param name="key">Key of key/value pair.</param>
	/// <returns>Returns whether key exists under specified dictionary.</returns>
	public bool HasKey(int index, string key) {
		// A key present with a JSON null value reports false here, the same as a missing key.
		return ValueForKey(index, key) is not null;
	}


	/// <summary>
	/// Returns whether a specific key exists at a specific index and is set to a specific value.
	/// </summary>
	/// <param name="index">Index of dictionary.</param>
	/// <param name="key">Key of key/value pair.</param>
	/// <param name="toValue">Value to which key should be set.</param>
	/// <returns>Returns whether key exists under specified dictionary and set to specified value.</returns>
	public bool ExistsAndEquals(int index, string key, object toValue) {
		// Equals compares boxed types too, so 5 (int) does not equal a stored 5L read from JSON.
		if (toValue is not null) {
			object val = ValueForKey(index, key);
			if (val is not null)
				return val.Equals(toValue);
		}
		return false;
	}


	/// <summary>
	/// Load the specified fileName. Sets all lists to null if not found or not a well-formed JSON. Returns false if not found.
	/// </summary>
	/// <param name="fileName">File name to load</param>
	protected bool LoadInternal(string fileName, bool fromUserStorage) {
		// Cleared first so a failed read or parse leaves no stale rows from an earlier load.
		mJsonData = null;
		string jsonStr = FileIO.Get.ReadTextFile(fileName, fromUserStorage);
		if (jsonStr != null) {
			try {
				// Any parse failure, including JSON that is not a list of objects, is swallowed
				// and leaves mJsonData null.
				mJsonData = JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(jsonStr);
			} catch (Exception) {
				// invalid json
			}
		}
		return mJsonData is not null;
	}


	// retrieve type-unsafe object
	object ValueForKey(int index, string key) {
		object val = null;
		// Guards against no data, out-of-range index and missing key, so callers only see null for
		// all three cases.
		if (mJsonData is not null && index >= 0 && index < mJsonData.Count && mJsonData[index].ContainsKey(key))
			val = mJsonData[index][key];
		return val;
	}


}
