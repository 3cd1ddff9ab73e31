/*
 * Process-wide logger reached through Get, with three levels, each written with its own prefix.
 * Object and script variants add context ahead of the message. Verbose output is off until
 * AllowVerboseLog, and UseLogger(false) silences everything. Text ends in PlatformLog, which does
 * nothing in this class, so a platform subclass must replace sInstance for output to appear.
 */
using System;

public class Logger
{
	private enum LogLevel
	{
		ERROR,
		WARNING,
		VERBOSE,
	}

	private bool mUseLogger = true;
	private bool mVerboseLog = false;
	/// <summary>
	/// Protected so a platform subclass's Init can swap in its own instance; callers holding Get
	/// see the current one.
	/// </summary>
	protected static Logger sInstance = new Logger();

	public static Logger Get { get { return sInstance; } }

	public void UseLogger(bool use) { mUseLogger = use; }
	public void AllowVerboseLog() { mVerboseLog = true; }
	public void ErrorLog(string s) { if(CanLog(LogLevel.ERROR)) Log(LogLevel.ERROR, s); }
	public void WarningLog(string s) { if(CanLog(LogLevel.WARNING)) Log(LogLevel.WARNING, s); }
	public void VerboseLog(string s) { if(CanLog(LogLevel.VERBOSE)) Log(LogLevel.VERBOSE, s); }
	public void ObjectError(string s, int objId, string objName) { if(CanLog(LogLevel.ERROR)) ObjectLog(LogLevel.ERROR, objId, objName, s); }
	public void ObjectWarning(string s, int objId, string objName) { if(CanLog(LogLevel.WARNING)) ObjectLog(LogLevel.WARNING, objId, objName, s); }
	public void ObjectVerbose(string s, int objId, string objName) { if(CanLog(LogLevel.VERBOSE)) ObjectLog(LogLevel.VERBOSE, objId, objName, s); }
	public void ScriptError(string s, string scriptFunction, string scriptLine = null) { if(CanLog(LogLevel.ERROR)) ScriptLog(LogLevel.ERROR, scriptFunction, scriptLine, s); }
	public void ScriptWarning(string s, string scriptFunction, string scriptLine) { if(CanLog(LogLevel.WARNING)) ScriptLog(LogLevel.WARNING, scriptFunction, scriptLine, s); }
	public void ScriptVerbose(string s, string scriptFunction, string scriptLine = null) { if(CanLog(LogLevel.VERBOSE)) ScriptLog(LogLevel.VERBOSE, scriptFunction, scriptLine, s); }

	private bool CanLog(LogLevel level)
	{
		// Errors and warnings need only the master switch. Verbose output also needs
		// AllowVerboseLog, which has no way to be turned back off.
		return mUseLogger && (level != LogLevel.VERBOSE || mVerboseLog);
	}
	private void Log(LogLevel level, string s)
	{
		PlatformLog((level == LogLevel.ERROR ? "! ERROR ! " : (level == LogLevel.WARNING ? "WARNING: " : "Verbose: ")) + s);
	}
	private void ObjectLog(LogLevel level, int objId, string objName, string s)
	{
		Log(level, "(Object id:" + objId + ", name:" + objName + "): " + s);
	}
	private void ScriptLog(LogLevel level, string scriptFunction, string scriptLine, string s)
	{
		// The script line is added on its own line only when it is given, e.g. "(Script function:
		// f): msg" followed by "-- Script line --: x".
		Log(level, "(Script function: " + scriptFunction + "): " + s + ((scriptLine != null) ? ("\n-- Script line --: " + scriptLine) : ""));
	}

	protected virtual void PlatformLog(string s) {}
}
