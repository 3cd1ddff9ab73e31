/*
 * Installs a logger that writes each message to the console.
 */
using System;

internal class LoggerPC : Logger
{
	public static void Init()
	{
		sInstance = new LoggerPC();
	}

	protected override void PlatformLog(string s)
	{
        Console.Write(s + "\n");
	}
}
