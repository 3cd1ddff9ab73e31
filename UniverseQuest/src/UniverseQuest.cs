/*
 * Process singleton that creates a test 3D box through the native bridge when constructed,
 * destroys it when finalized, and runs the server version check. CheckForUpdate starts an async
 * HTTP fetch into a StringBuilder shared under a lock, and each Loop tick polls that buffer. When
 * the fetched text is a newer version it notifies the event handler, then drops the buffer.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;


public class UniverseQuest : BaseProcess {
	public static UniverseQuest Get { get; private set; }

	private StringBuilder mServerVersion = new StringBuilder();
	private readonly object mVersionCheckLocker = new object();

	private readonly int mTest3DBoxHandle = -1;

	public UniverseQuest() {
		Get = this;

		// Box at position (2, 0, 5) with unit size; the handle is kept for the finalizer.
		mTest3DBoxHandle = D3DCreate3DBox(2, 0, 5, 1, 1, 1);
	}

	~UniverseQuest() {
		D3DDestroy3DObject(mTest3DBoxHandle);
	}

	internal void CheckForUpdate() {
		// UQ_SERVER_URL points the update check (and the telemetry) at another server.
		NetServices.Get.HttpResponseAsync((Environment.GetEnvironmentVariable("UQ_SERVER_URL") ?? "https://apps.example") + "/uqv.txt", mServerVersion, mVersionCheckLocker);
	}

	protected override void Loop() {
		base.Loop();

		// Returns here while nothing has arrived, and on every tick after the buffer is dropped.
		if (mServerVersion == null || mServerVersion.Length == 0) { return; }

		lock (mVersionCheckLocker) {
			string version = mServerVersion.ToString();
			// Only an eight-digit numeric reply counts; with equal lengths, digit strings compare
			// like numbers, e.g. "30000000" beats "20000000".
			if (version.Length == 8 && StringUtils.IsNumeric(version) && version.CompareTo(UniverseQuestEventHandler.THIS_VERSION) > 0) {
				UniverseQuestEventHandler.Get.UpdateAvailable();
			}

			// Nulling the buffer makes later ticks stop at the first check, so the handler is
			// notified only once per fetch.
			mServerVersion = null;
		}
	}

	[DllImport("FWBridge.dll", EntryPoint = "D3DCreate3DBox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
	public static extern int D3DCreate3DBox(float px, float py, float pz,
												float sx, float sy, float sz);

	[DllImport("FWBridge.dll", EntryPoint = "D3DDestroy3DObject", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
	public static extern void D3DDestroy3DObject(int objHandle);
}
