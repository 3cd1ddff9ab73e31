using System.Diagnostics;

internal class NetServicesPC : NetServices
{
	public static void Init()
	{
		sInstance = new NetServicesPC();
	}

	public override void OpenURL(string url)
	{
		// Opens the URL with the shell's default handler; Mono on Linux does not fall back to
		// xdg-open for a URL, so it is handed to it directly there.
		if (System.Environment.OSVersion.Platform == System.PlatformID.Unix) Process.Start("xdg-open", url); else Process.Start(url);
	}
}
