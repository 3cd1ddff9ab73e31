using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

// The tests share the engine's singletons, so they run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the program as UniverseQuestPCMain does (game init, CorePC, Init, Deserialize(true)) in a
/// working folder, with user storage in a fresh temporary folder, then drives it frame by frame and
/// gives it input through the window's own events, which InputPC turns into Input.Get's state.
/// </summary>
public static class ProgramHarness
{
    public static readonly string BinDir = AppDomain.CurrentDomain.BaseDirectory;
    public static string UserDir { get; private set; }
    public static StringWriter Log { get; private set; }
    /// <summary>Where the stand-in server records telemetry keys and the stand-in opener URLs.</summary>
    public static string TelemetryLog { get; private set; }
    public static string OpenedLog { get; private set; }
    static System.Net.HttpListener sServer;

    /// <summary>
    /// Starts the game on the shipped data (the test's folder, where the build copies it). Given
    /// another working folder, it starts the engine alone on that folder's state files, with the
    /// given event handler factory (the engine's own by default) in place of the game's.
    /// keepUserDir keeps the previous start's profile, as a second start of the program does.
    /// The update and telemetry addresses go to a fresh stand-in server on this machine that answers
    /// serverVersion, and URLs to the stand-in opener.
    /// </summary>
    public static void Start(string workDir = null, bool keepUserDir = false, EventHandlerFactory factory = null, string serverVersion = "20210208")
    {
        // Each start's telemetry worker keeps a pool thread for good, so the pool is kept large
        // enough for the engine's own tasks; and the previous start's keys go to its own server.
        ThreadPool.SetMinThreads(64, 64);
        var queue = NetServices.Get == null ? null : (System.Collections.IList)Field(NetServices.Get, "mTMQueue");
        for (int i = 0; i < 200 && queue?.Count > 0; i++)
            Thread.Sleep(10);
        sServer?.Close();
        var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        probe.Start();
        string url = "http://127.0.0.1:" + ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        TelemetryLog = Path.GetTempFileName();
        OpenedLog = Path.GetTempFileName();
        sServer = StubServer.Serve(url + "/", serverVersion, TelemetryLog);
        Environment.SetEnvironmentVariable("UQ_SERVER_URL", url);
        Environment.SetEnvironmentVariable("UQ_OPENED_LOG", OpenedLog);
        string stubBin = Path.GetFullPath(Path.Combine(BinDir, "../../../../stubs/opener"));
        if (!Environment.GetEnvironmentVariable("PATH").StartsWith(stubBin))
            Environment.SetEnvironmentVariable("PATH", stubBin + ":" + Environment.GetEnvironmentVariable("PATH"));

        foreach (Form f in new System.Collections.ArrayList(Application.OpenForms)) f.Dispose();
        // The X pointer waits outside the new window, so no motion from where it was comes late.
        Cursor.Position = new System.Drawing.Point(0, 0);
        if (!keepUserDir || UserDir == null)
        {
            UserDir = Path.Combine(Path.GetTempPath(), "uqtest-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(UserDir);
        }
        // Mono takes LocalApplicationData from XDG_DATA_HOME.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", UserDir);
        Directory.SetCurrentDirectory(workDir ?? BinDir);
        Log = new StringWriter();
        Console.SetOut(Log);

        UniverseQuestGame.InitUniverseQuest();
        if (workDir != null)
            EventHandlerFactory.Factory = factory ?? new EventHandlerFactory();
        CorePC.FormCaption = "UniverseQuestPC (FrameWorkCore v1.5.6)";
        CorePC.Create();
        Core.Get.Init();
        Core.Get.Deserialize(true);
    }

    /// <summary>A new temporary working folder holding the given files (name, content).</summary>
    public static string WorkDir(params string[] nameContent)
    {
        string dir = Path.Combine(Path.GetTempPath(), "uqwork-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        for (int i = 0; i + 1 < nameContent.Length; i += 2)
            File.WriteAllText(Path.Combine(dir, nameContent[i]), nameContent[i + 1]);
        return dir;
    }

    public static void Frames(int count = 1)
    {
        for (int i = 0; i < count; i++)
        {
            Core.Get.Advance();
            Core.Get.Render();
        }
    }

    /// <summary>Runs frames until this many seconds of game time have passed.</summary>
    public static void Seconds(float seconds)
    {
        float end = SystemTime.Time + seconds;
        while (SystemTime.Time < end)
        {
            Thread.Sleep(10);
            Frames();
        }
    }

    /// <summary>Runs frames until done holds, for at most five seconds.</summary>
    public static void Until(Func<bool> done)
    {
        var clock = System.Diagnostics.Stopwatch.StartNew();
        while (!done() && clock.ElapsedMilliseconds < 5000)
            Seconds(0.01f);
    }

    public static Form Window => (Form)Field(CorePC.Get, "mForm");

    /// <summary>A private field of the object, looked up through its base types.</summary>
    public static object Field(object o, string name)
    {
        for (Type t = o.GetType(); t != null; t = t.BaseType)
        {
            FieldInfo f = t.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
            if (f != null) return f.GetValue(o);
        }
        return null;
    }

    /// <summary>Window pixel of a canvas point, as Core maps the canvas into the window.</summary>
    public static System.Drawing.Point ToWindow(Vector2F canvas)
    {
        var size = Window.ClientSize;
        float scale = Math.Min(size.Width / Core.CanvasW, size.Height / Core.CanvasH);
        float ox = 0.5f * (size.Width - Core.CanvasW * scale), oy = 0.5f * (size.Height - Core.CanvasH * scale);
        return new System.Drawing.Point((int)Math.Round(ox + canvas.x * scale), (int)Math.Round(oy + canvas.y * scale));
    }

    /// <summary>
    /// Queues a window event, so that it is dispatched, as a real one is, while the next frame's
    /// Input.Advance pumps the window's messages.
    /// </summary>
    static void Raise(string method, EventArgs args)
    {
        Form window = Window;
        MethodInfo raise = typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance);
        window.BeginInvoke((Action)(() => raise.Invoke(window, new object[] { args })));
    }

    static MouseEventArgs Mouse(Vector2F canvas, MouseButtons button = MouseButtons.None)
    {
        var p = ToWindow(canvas);
        // The X pointer goes there too, so the display's own motion events agree.
        Cursor.Position = Window.PointToScreen(p);
        return new MouseEventArgs(button, 0, p.X, p.Y, 0);
    }

    public static void MoveTo(Vector2F canvas)
    {
        Raise("OnMouseMove", Mouse(canvas));
        Frames();
    }

    public static void MoveTo(BaseObject o) { MoveTo(o.Bound.Center); }

    public static void Press(Vector2F canvas) { Raise("OnMouseMove", Mouse(canvas)); Raise("OnMouseDown", Mouse(canvas, MouseButtons.Left)); Frames(); }

    public static void Release(Vector2F canvas) { Raise("OnMouseMove", Mouse(canvas)); Raise("OnMouseUp", Mouse(canvas, MouseButtons.Left)); Frames(); }

    public static void Click(Vector2F canvas)
    {
        MoveTo(canvas);
        Press(canvas);
        Release(canvas);
    }

    public static void Click(BaseObject o) { Click(o.Bound.Center); }

    public static void KeyDown(Keys key) { Raise("OnKeyDown", new KeyEventArgs(key)); }

    public static void KeyUp(Keys key) { Raise("OnKeyUp", new KeyEventArgs(key)); }

    public static T El<T>(string name) where T : BaseElement { return Core.Get.GetElement<T>(name); }

    public static bool LoggedError => Log.ToString().Contains("! ERROR !");
}
