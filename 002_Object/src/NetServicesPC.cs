using System.Diagnostics;

internal class NetServicesPC : NetServices
{
	public static void Init()
	{
		sInstance = new NetServicesPC();
	}

	public override void OpenURL(string url)
	{
		// Opens the URL with the shell's default handler.
		Process.Start(url);
	}
}
