/*
 * Loads a line-based script into a table of named functions and then runs those functions against
 * a sender object. Load reads tagged lines through GetNextTag, GetNextFunction and
 * GetNextScriptLine; a function that declares parameters is stored under "name:count", and its
 * parameter names are kept in a second dictionary under the same key. RunWithParams copies each
 * stored line and expands the random-number, object-identity and parameter macros in it. It then
 * calls a subfunction recursively, forwards to an engine callback, or sets a property through
 * reflection. A bad line is logged and skipped, and the run returns false if any line failed;
 * Clear empties both dictionaries.
 */
using System;
using System.Collections.Generic;

public class Script {
    /// <summary>
    /// Created when the type is initialized; Get returns this one instance.
    /// </summary>
    private static Script sInstance = new Script();
    public static Script Get {
        get {
            return sInstance;
        }
    }

    // script tags
    private static readonly int OK = 0;
    /// <summary>
    /// EOB marks the end of a function body (a '%' line), EOF the end of the file and ERR a
    /// malformed line; the GetNext* readers return these codes.
    /// </summary>
    private static readonly int EOB = 1;
    private static readonly int EOF = 2;
    private static readonly int ERR = 3;
    private static readonly char TAG_FUNCTION_BEGIN = '@';
    private static readonly char TAG_FUNCTION_CALL = '*';
    private static readonly char TAG_CODE_CALLBACK = '>';
    private static readonly char TAG_PROPERTY_SET = '#';
    private static readonly char TAG_FUNCTION_END = '%';
    private static readonly char TAG_COMMENT = '^';
    /// <summary>
    /// Every character that IsTag accepts as the first character of a line; a line starting with
    /// anything else makes GetNextTag return ERR.
    /// </summary>
    private static readonly char[] sTags = { TAG_FUNCTION_BEGIN, TAG_FUNCTION_CALL, TAG_CODE_CALLBACK, TAG_PROPERTY_SET, TAG_FUNCTION_END, TAG_COMMENT};

    // value coding
    private static readonly char VAL_STRING = '$';
    /// <summary>
    /// Shares '#' with TAG_PROPERTY_SET without clashing: Load strips the set tag, and VAL_REF is
    /// only read as the character right after '='.
    /// </summary>
    private static readonly char VAL_REF = '#';

    // macros
    private static readonly char MACRO_RANDOM = '&';
    /// <summary>
    /// Each run replaces these in every line with the sender's Id and Name.
    /// </summary>
    private static readonly string MACRO_OBJ_ID = "!x";
    private static readonly string MACRO_OBJ_NAME = "!n";

    // separators
    private static readonly char OBJ_PROP_SEPARATOR = '.';
    private static readonly char PROP_VAL_SEPARATOR = '=';
    /// <summary>
    /// Prefixes parameter names in declarations and in uses, and also joins a function name to its
    /// argument count in the dictionary key, e.g. "move:2".
    /// </summary>
    private static readonly char PARAMETER_TAG = ':';

    // functions database
    private Dictionary<string, List<string>> mFunctions = new Dictionary<string, List<string>>();
    /// <summary>
    /// Holds the declared parameter names without ':' for functions that declare parameters, under
    /// the same "name:count" key as mFunctions.
    /// </summary>
    private Dictionary<string, List<string>> mFunctionParams = new Dictionary<string, List<string>>();

    //
    // Clear
    //
    // removes all functions
    public void Clear() {
        mFunctions.Clear();
        mFunctionParams.Clear();
    }

    #region parse script
    /// <summary>
    /// Replaces each &amp;max&amp; or &amp;min_max&amp; with RndGen.GetInt(min, max), where min
    /// defaults to 0; for example "x.A=$&amp;2_5&amp;" becomes "x.A=$" followed by the drawn
    /// number. Returns false on an unmatched '&amp;' or a bound that is not an integer.
    /// </summary>
    private bool ParseRandomNumberMacros(ref string line) {
        int currIdx = 0;
        while (true) {
            // find macro begin
            int idxBegin = line.IndexOf(MACRO_RANDOM, currIdx);
            if (idxBegin < 0)
                return true;

            // find macro end
            int idxEnd = line.IndexOf(MACRO_RANDOM, idxBegin + 1);
            if (idxEnd < 0)
                return false;

            // check if somebody imputted escape sequence
            if (idxEnd == idxBegin + 1) {
                line = line.Remove(idxEnd, 1);
                currIdx = idxEnd;
                continue;
            }

            // extract str minVal to maxVal
            string stMinVal = null;
            string stMaxVal = line.Substring(idxBegin + 1, idxEnd - idxBegin - 1);
            // "&3_9&" gives min "3" and max "9"; "&9&" has no '_', so min stays 0.
            int i = stMaxVal.IndexOf('_');
            if (i >= 0) {
                stMinVal = stMaxVal.Substring(0, i);
                stMaxVal = stMaxVal.Substring(i + 1);
            }
            // check int cast
            int minVal = 0, maxVal = 0;
            if (stMinVal != null && !Int32.TryParse(stMinVal, out minVal))
                return false;
            if (!Int32.TryParse(stMaxVal, out maxVal))
                return false;

            int value = RndGen.GetInt(minVal, maxVal);
            line = line.Remove(idxBegin, idxEnd - idxBegin + 1);
            line = line.Insert(idxBegin, value.ToString());
            // The inserted digits contain no '&', so restarting the scan here moves on to the next
            // macro.
            currIdx = idxBegin;
        }
    }

    private void ParseObjectIdentityMacros(ref string line, BaseObject sender) {
        // A plain textual replace, so every occurrence anywhere in the line changes; sender must
        // be non-null because its Id and Name are read.
        line = line.Replace(MACRO_OBJ_ID, sender.Id.ToString());
        line = line.Replace(MACRO_OBJ_NAME, sender.Name);
    }

    /// <summary>
    /// Replaces ":name" with the value at the same position. RunWithParams looks up names under a
    /// key that carries the value count, so the two lists have equal length.
    /// </summary>
    private void ParseParametersMacros(ref string line, List<string> parameterNames, string[] parameterValues) {
        int length = parameterNames.Count;
        for (int i = 0; i < length; ++i) {
            line = line.Replace(PARAMETER_TAG.ToString() + parameterNames[i], parameterValues[i]);
        }
    }

    /// <summary>
    /// The text before the first '.' identifies the object: an integer is looked up as an id,
    /// anything else as a name; "12.Visible=$1" looks up id 12. Returns null with dotIdx -1 when
    /// there is no '.'.
    /// </summary>
    private BaseObject ParseObject(string line, BaseObject sender, out int dotIdx) {
        dotIdx = line.IndexOf(OBJ_PROP_SEPARATOR);
        if (dotIdx < 0)
            return null;

        BaseObject obj = null;

        string objIdentifier = line.Substring(0, dotIdx);
        // check if identifier is object id
        int id = -1;
        if (Int32.TryParse(objIdentifier, out id))
            obj = Core.Get.GetBaseObject(id);
        // identifier is object name
        else
            obj = Core.Get.GetBaseObject(objIdentifier);
        return obj;
    }

    /// <summary>
    /// Takes the text between the dot and the first '=' after it; "hero.X=$5" gives "X" with eqIdx
    /// 6.
    /// </summary>
    private string ParseProperty(string line, int dotIdx, out int eqIdx) {
        eqIdx = line.IndexOf(PROP_VAL_SEPARATOR, dotIdx + 1);
        if (eqIdx < 0)
            return null;

        return line.Substring(dotIdx + 1, eqIdx - dotIdx - 1);
    }

    /// <summary>
    /// The character after '=' picks the kind. '$' returns the rest of the line literally, "" when
    /// nothing follows. '#' treats the rest as "object.property" and reads that property's current
    /// value, so "a.X=#b.Y" yields b's Y. Any other character, or none, gives null.
    /// </summary>
    private string ParseValue(string line, BaseObject sender, int eqIdx) {
        // check valid value tag
        char c = line.Length > eqIdx + 1 ? line[eqIdx + 1] : '\0';
        if (c != VAL_STRING && c != VAL_REF)
            return null;
        string value = line.Substring(eqIdx + 2);

        // string value
        if (c == VAL_STRING)
            return value;

        // object reference
        int dotIdx = 0;
        BaseObject referencedObj = ParseObject(value, sender, out dotIdx);
        if (referencedObj == null)
            return null;
        // Everything after the first dot of the reference becomes the property name.
        string refProp = value.Substring(dotIdx + 1);
        value = Reflection.GetPropertyStringValue(referencedObj, refProp);
        if (value == null)
            return null;

        return value;
    }

    /// <summary>
    /// Splits a call such as "*move(3 4)" into name "move" and arguments {"3","4"}. Without '(' the
    /// arguments stay null and the name is the line minus its tag.
    /// </summary>
    private void GetFunctionNameAndParameters(string scriptLine, out string functionName, out string[] functionParameters) {
        functionName = scriptLine.Substring(1); // function name is always line minus tag
        functionParameters = null;
        if (scriptLine.Contains("(")) { // function has parameters
            string strParams = StringUtils.SubStringFromCharToChar(scriptLine, '(', ')');
            // Splits on single spaces, so two adjacent spaces give an empty argument that still
            // counts toward the ":count" key.
            functionParameters = strParams.Split(' ');
            functionName = StringUtils.SubStringToChar(functionName, '(');
        }
    }
    #endregion
    #region run script
    public bool HasFunction(string function) {
        return mFunctions.ContainsKey(function);
    }

    public bool Run(string function, BaseObject sender) {
        return RunWithParams(function, sender, null);
    }

    public bool RunWithParams(string function, BaseObject sender, string[] parameterValues) {
        // function name is always addressed the same - funcName, funcname:0, funcname:1, ...
        int parametersLength = parameterValues != null ? parameterValues.Length : 0;
        // Two values for "move" look up "move:2", the key Load built from a two-parameter
        // declaration; no values look up the bare name.
        function = parametersLength > 0 ? function + PARAMETER_TAG.ToString() + parametersLength : function;

        // check function
        if (!mFunctions.ContainsKey(function)) {
            Logger.Get.ScriptError("Attempt to run non existing function", function);
            return false;
        }

        // get function data
        List<string> scriptLines = mFunctions[function];
        // A ":count" key exists in mFunctions only when the declaration had parameters, and Load
        // then also filled mFunctionParams under that key.
        List<string> parameterNames = (parametersLength > 0) ? mFunctionParams[function] : null;
        Logger.Get.ScriptVerbose("Script function started", function);

        bool errorOccured = false;
        // execute every script line
        foreach (string invariableLine in scriptLines) {
            // Works on a copy because macro expansion rewrites the text on each run; the stored
            // line stays intact for later runs and for error logs.
            string line = invariableLine;

            // process macros
            if (!ParseRandomNumberMacros(ref line)) {
                Logger.Get.ScriptError("Pre-process error", function, invariableLine);
                errorOccured = true;
                continue;
            }
            ParseObjectIdentityMacros(ref line, sender);
            if (parametersLength > 0)
                ParseParametersMacros(ref line, parameterNames, parameterValues);

            // Property-set lines lost their '#' at load, so they start with the object identifier
            // and fall to the else branch.
            char tag = line[0];
            if (tag == TAG_FUNCTION_CALL || tag == TAG_CODE_CALLBACK) // function call
            {
                string functionName = null;
                string[] functionParameters = null;
                GetFunctionNameAndParameters(line, out functionName, out functionParameters);
                if (tag == TAG_FUNCTION_CALL) {
                    Logger.Get.ScriptVerbose("Invoking subfunction: " + functionName, function);
                    // The subfunction's return value is not checked, so its errors are logged
                    // inside it but do not make this run return false.
                    RunWithParams(functionName, sender, functionParameters);
                }
                else {
                    Logger.Get.ScriptVerbose("Invoking engine callback: " + functionName, function);
                    EventHandler.Get.ScriptCallback(functionName, sender, functionParameters);
                }
            }
            else // property set
            {
                // find Object
                int dotIdx = 0;
                // Each failing stage below logs, marks the error and moves to the next line
                // instead of aborting, so later lines still run.
                BaseObject targetObj = ParseObject(line, sender, out dotIdx);
                if (targetObj == null) {
                    Logger.Get.ScriptError("Object to set parse error", function, invariableLine);
                    errorOccured = true;
                    continue;
                }

                // find property
                int eqIdx = 0;
                string prop = ParseProperty(line, dotIdx, out eqIdx);
                if (prop == null) {
                    Logger.Get.ScriptError("Property to set parse error", function, invariableLine);
                    errorOccured = true;
                    continue;
                }

                // find value
                string value = ParseValue(line, sender, eqIdx);
                if (value == null) {
                    Logger.Get.ScriptError("Value parse error", function, invariableLine);
                    errorOccured = true;
                    continue;
                }

                // set value
                if (!Reflection.SetPropertyStringValue(targetObj, prop, value)) {
                    Logger.Get.ScriptError("Error setting value to object", function, invariableLine);
                    errorOccured = true;
                    continue;
                }
            } // ~ property set
        }

        if (!errorOccured)
            Logger.Get.ScriptVerbose("Script function finished correctly", function);

        // True only when every line parsed and its property set succeeded.
        return !errorOccured;
    }
    #endregion
    #region load script
    /// <summary>
    /// Registers every function in the file. It returns false on a read error, a duplicate key or a
    /// malformed parameter list; functions finished before a failure stay registered.
    /// </summary>
    public bool Load(string path) {
        int file = FileIO.Get.OpenFileR(path, true);
        if (file == -1)
            return false;

        while (true) {
            string function = null, parameters = null;

            int status = GetNextFunction(file, out function, out parameters);
            // EOF here can only arrive between functions, so it counts as success, even for a file
            // with no functions.
            if (status == Script.EOF) { // file end, success
                FileIO.Get.CloseFile(file);
                return true;
            }
            if (status == Script.ERR) { // error, fail
                FileIO.Get.CloseFile(file);
                return false;
            }
            // The check uses the ":count" key, so "move:1" and "move:2" can coexist but a second
            // "move:2" fails the load.
            if (mFunctions.ContainsKey(function)) { // function already added, fail
                FileIO.Get.CloseFile(file);
                return false;
            }

            // parse function parameters
            if (parameters != null) {
                // "(:x :y)" has two ':' and splits into two names; a mismatch catches extra spaces
                // or names that lack the ':'.
                int parametersCount = StringUtils.CountCharOccurence(parameters, PARAMETER_TAG);
                string[] parameterNames = parameters.Split(' ');
                if (parameterNames.Length != parametersCount) { // error, fail
                    FileIO.Get.CloseFile(file);
                    return false;
                }

                List<string> parametersList = new List<string>();

                foreach (string name in parameterNames) {
                    if (name[0] != PARAMETER_TAG) { // error, fail
                        FileIO.Get.CloseFile(file);
                        return false;
                    }
                    parametersList.Add(name.Substring(1)); // don't add tag
                }

                mFunctionParams.Add(function, parametersList);
            }

            List<string> funcScripts = new List<string>();

            // add function lines
            while (true) {
                string scriptLine = null;

                status = GetNextScriptLine(file, out scriptLine);
                if (status == Script.EOB) // end of function, continue
                    break;
                // GetNextScriptLine also reports end of file as ERR, so a body without a closing
                // '%' line fails the load.
                if (status == Script.ERR) { // error, fail
                    FileIO.Get.CloseFile(file);
                    return false;
                }

                funcScripts.Add(scriptLine);
            } // function lines

            mFunctions.Add(function, funcScripts);
        } // while function
    }

    private static int GetNextFunction(int fileHandle, out string function, out string parameters) {
        parameters = null;

        // get next function
        int status = GetNextTag(fileHandle, out function);
        if (status != Script.OK)
            return status;
        // Any other tag where a function should begin is an error.
        if (function[0] != TAG_FUNCTION_BEGIN)
            return Script.ERR;

        // trim
        function = function.Substring(1);

        // parameters check
        if (function.IndexOf(PARAMETER_TAG) >= 0) {
            // extract
            parameters = StringUtils.SubStringFromCharToChar(function, '(', ')');
            if (parameters == null)
                return Script.ERR;

            // replace parameter '(a b c)' with 'function:3' where 3 is param count
            int parametersCount = StringUtils.CountCharOccurence(parameters, PARAMETER_TAG);
            function = StringUtils.SubStringToChar(function, '(') + PARAMETER_TAG.ToString() + parametersCount;
        }
        return Script.OK;
    }

    private static int GetNextScriptLine(int fileHandle, out string scriptLine) {
        // get next line
        if (GetNextTag(fileHandle, out scriptLine) != Script.OK)
            return Script.ERR;

        // Set lines are stored without '#'; call and callback lines keep their tag because
        // RunWithParams dispatches on it.
        if (scriptLine[0] == TAG_PROPERTY_SET) {
            scriptLine = scriptLine.Substring(1); // trim the property set tag
            return Script.OK;
        }
        if (scriptLine[0] == TAG_FUNCTION_CALL || scriptLine[0] == TAG_CODE_CALLBACK)
            return Script.OK;
        // '%' ends the body; any other tag inside a body, such as a nested '@', is an error.
        if (scriptLine[0] == TAG_FUNCTION_END)
            return Script.EOB;
        else
            return Script.ERR;
    }

    // check if line has a tag at the beginning
    // tags are uni-char tags, so we can check that way
    private static int GetNextTag(int fileHandle, out string tagStr) {
        string line;
        // line is empty or is comment, skip line
        do {
            // Blank lines and '^' comment lines are skipped, and leading and trailing whitespace
            // is trimmed before the tag check.
            line = FileIO.Get.ReadLine(fileHandle);
            // EOF reached
            if (line == null) {
                tagStr = null;
                return Script.EOF;
            }
            line = line.Trim();
        }
        while (line.Length == 0 || line[0] == TAG_COMMENT);
        // invalid tag
        if (!IsTag(line[0])) {
            tagStr = null;
            return Script.ERR;
        }
        // Returns the whole trimmed line, tag included; callers strip the tag themselves.
        tagStr = line;
        return Script.OK;
    }

    // checks if char is tag
    private static bool IsTag(char c) {
        // A linear scan over the six tag characters.
        foreach (char ch in sTags) {
            if (c == ch)
                return true;
        }
        return false;
    }
    #endregion
} // ~ class Script
