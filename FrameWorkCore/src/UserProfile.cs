public class UserProfile {
    public static UserProfile Get { get; private set; }

    protected string mFileName;
    protected JsonReadWrite mJSON;

    internal static void Init() {
        // The profile file is stored without encoding.
        Get = new UserProfile("prof.data", false);
    }

    //
    //  C'tor
    //
    protected UserProfile(string fileName, bool encode) {
        mFileName = fileName;
        mJSON = new JsonReadWrite(fileName, encode);
        // An empty or missing file gets a new dictionary, so the getters and setters always have
        // entry 0 to work on.
        if (mJSON.Count == 0)
            mJSON.NewDictionary();
    }

    //
    // Delete
    //
    // deletes old profile
    public void Delete() {
        FileIO.Get.DeleteFile(mFileName, true);
    }

    //
    //  GetString
    //
    //  gets string value from file
    public string GetString(string key, string defaultValue) {
        return mJSON.StringForKey(0, key, defaultValue);
    }

    //
    //  GetInt
    //
    //  gets int value from file
    public int GetInt(string key, int defaultValue) {
        return mJSON.IntForKey(0, key, defaultValue);
    }

    //
    //  GetBool
    //
    //  gets bool value from file
    public bool GetBool(string key, bool defaultValue) {
        return mJSON.BoolForKey(0, key, defaultValue);
    }

    //
    //  SetValue
    //
    //  sets object value to file
    public bool SetValue(string key, object value) {
        // An unchanged value returns success without rewriting the file.
        if (mJSON.ExistsAndEquals(0, key, value)) {
            return true;
        }

        // The file is saved only if the set succeeded; failure of either returns false.
        return mJSON.SetValueForKey(0, key, value) && mJSON.Save(mFileName);
    }
} // ~ class UserProfile
