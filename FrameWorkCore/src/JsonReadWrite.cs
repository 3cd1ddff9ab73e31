using System;
using System.IO;
using System.Collections.Generic;
using Newtonsoft.Json;


/// <summary>
/// Serializable class to read/write from/to JSON file.
/// The JSON is expected to be a list of one or multiple dictionaries.
/// </summary>
public class JsonReadWrite: JsonRead {

	/// <summary>
	/// Set only by the file-loading constructor; the parameterless one leaves it false, so Save
	/// writes plain text.
	/// </summary>
	readonly bool mEncode;


	/// <summary>
	/// Create an empty list of dictionaries so you're ready to add some.
	/// </summary>
	public JsonReadWrite() {
		New();
	}


	/// <summary>
	/// Create this JsonReadWrite object and attempt to load file into memory.
	/// </summary>
	/// <param name="fileName">File name and path.</param>
	/// <param name="encode">Whether save(); should encode JSON when saving true = encode, false = plain text.</param>
	public JsonReadWrite(string fileName, bool encode) {
		mEncode = encode;
		Load(fileName);
	}


	/// <summary>
	/// Creates new outer list with no dictionaries, so old JSON data is discarded.
	/// </summary>
	public void New() {
		mJsonData = new List<Dictionary<string, object>>();
	}


	/// <summary>
	/// Creates new mini dictionary, appends it to outer list.
	/// </summary>
	public void NewDictionary() {
		// Throws if mJsonData is null; New or a successful Load must run first.
		mJsonData.Add(new Dictionary<string, object>());
	}


	/// <summary>
	/// Creates new mini dictionary at specified index in outer list.
	/// </summary>
	/// <param name="index">Index of new mini dictionary (between 0 and Count - 1).</param>
	public void NewDictionaryAtIndex(int index) {
		// Index may also equal Count, which appends; anything outside 0..Count throws.
		mJsonData.Insert(index, new Dictionary<string, object>());
	}


	/// <summary>
	/// Removes mini dictionary at specified index in outer list. Nothing happens if index is invalid.
	/// </summary>
	/// <param name="index">Index of mini dictionary to remove (between 0 and Count - 1).</param>
	public void RemoveDictionaryAtIndex(int index) {
		if (index >= 0 && index < mJsonData.Count)
			mJsonData.RemoveAt(index);
	}


	/// <summary>
	/// Sets value for a specified key under a specified index/row/[mini]-dictionary.
	/// </summary>
	/// <returns>Whether value could be set. Returns false if index is invalid or val isn't of type bool, int, long, float or string.</returns>
	/// <param name="index">Index of mini dictionary.</param>
	/// <param name="key">Key for val to set.</param>
	/// <param name="value">Value of type bool, int, long, float or string.</param>
	public bool SetValueForKey(int index, string key, object value) {
		// A null value is rejected rather than stored, so a key can never be set to JSON null this
		// way.
		if (index >= 0 && index < mJsonData.Count && value is not null) {
			// Double is not accepted, so a value read back as double cannot be written again
			// without casting to float.
			if (value is bool || value is int || value is long || value is float || value is string) {
				mJsonData[index][key] = value;
				return true;
			}
		}
		return false;
	}


	/// <summary>
	/// Load the specified fileName. Sets all lists to null if not found or not a well-formed JSON. Returns false if not found. 
	/// Also creates new empty JSON, so you can add to it right away.
	/// </summary>
	/// <returns>Whether file could be loaded.</returns>
	/// <param name="fileName">File name.</param> 
	public bool Load(string fileName) {
		// Loads from user storage, unlike JsonRead.GetJsonRead.
		bool fileLoaded = LoadInternal(fileName, true);
		if (!fileLoaded) {
			// Keeps mJsonData non-null so the write methods never see a null list after a failed
			// load.
			New();	// make sure to create new, empty JSON if no file can be loaded (to force creation of empty, new JSON file)
		}
		return fileLoaded;
	}


	/// <summary>
	/// Create file and save JSON to specified filename/path.
	/// </summary>
	/// <param name="fileName">File name and path.</param>
	/// <returns>Success flag.</returns>
	public bool Save(string fileName) {
		try {
			string jsonStr = JsonConvert.SerializeObject(mJsonData);
			// Always written to user storage, matching where Load reads from.
			FileIO.Get.WriteTextFile(fileName, true, mEncode, jsonStr);
			return true;
		} catch (Exception) {
		}
		return false;
	}


}
