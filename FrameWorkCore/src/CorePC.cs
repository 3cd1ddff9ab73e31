/*
 * Runs the Windows desktop host. Init sets up the platform services in a fixed order, then builds
 * a form, restores its size, position and full-screen or maximized state from the user profile,
 * and binds the native bridge and canvas to its handle. Form events only raise flags. Run advances
 * a frame, then applies those flags once per pass: it saves the window geometry back to the
 * profile, toggles full screen, and stops when the form closes or Quit is called. Quit and
 * SwitchFullScreen also just set flags, so their effect lands on the next pass.
 */
using System;

using System.Drawing;

using System.Windows.Forms;
using System.Diagnostics;
using System.Runtime.InteropServices;

public class CorePC : Core
{
    [DllImport("FWBridge.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, EntryPoint = "FWBridgePCInit")]
    public static extern void FWBridgePCInit(System.IntPtr hwnd);

    public static void Create() { sInstance = new CorePC(); }
    public static CorePC Get { get { return sInstance as CorePC; } }

    private static string sFormCaption = kCoreVersion;
    public static string FormCaption { set { sFormCaption = value; } }

    private RawInputForm mForm;
    private bool mBreakLoop = false;
    private bool mResizeFlag = false;
    private bool mPositionFlag = false;
    private bool mFullScreenFlag = false;
    private bool mWasMaximized = false;

    protected CorePC()
    {
        mTargetPlatform = TargetPlatform.WindowsDesktopPlatform;
    }

    /// <summary>
    /// Logger and file IO come before base.Init. The form, whose setup creates input and canvas,
    /// comes before the network and media services.
    /// </summary>
    public override void Init()
    {
        LoggerPC.Init();
        FileIOPC.Init();
        base.Init();

        FormInit();
        NetServicesPC.Init();
        MediaLibraryServicesPC.Init();
    }

    private void FormInit()
    {
        mForm = new RawInputForm();
        InputPC.Init(mForm);

        Rectangle screen = Screen.PrimaryScreen.Bounds;

        // Stored sizes are capped at the screen size. The defaults are 90% by 80% of the screen,
        // e.g. 1728x864 on 1920x1080. That size is centred and shifted up and left, giving x=86
        // and y=58. The corner is clamped to lie between 0 and 100 pixels short of the screen's
        // right and bottom edges.
        int w = Math.Min(screen.Width, UserProfile.Get.GetInt("wndW", (int)(0.9f * screen.Width)));
        int h = Math.Min(screen.Height, UserProfile.Get.GetInt("wndH", (int)(0.8f * screen.Height)));
        int x = Math.Min(screen.Width - 100, Math.Max(0, UserProfile.Get.GetInt("wndX", (screen.Width - w) / 2 - 10)));
        int y = Math.Min(screen.Height - 100, Math.Max(0, UserProfile.Get.GetInt("wndY", (screen.Height - h) / 2 - 50)));

        mForm.FormBorderStyle = FormBorderStyle.Sizable;
        mForm.StartPosition = FormStartPosition.Manual;
        mForm.ClientSize = new Size(w, h);
        mForm.Location = new Point(x, y);
        mForm.MaximizeBox = true;
        mForm.Text = sFormCaption;

        // The handlers only set flags, and Run acts on them between frames.
        mForm.FormClosed += (object sender, FormClosedEventArgs args) => { mBreakLoop = true; };
        mForm.ClientSizeChanged += (object sender, System.EventArgs args) => { mResizeFlag = true; };
        mForm.LocationChanged += (object sender, System.EventArgs args) => { mPositionFlag = true; };
        // KeyData of Alt+Enter is Keys.Return | Keys.Alt.
        mForm.KeyDown += (object sender, KeyEventArgs args) => { mFullScreenFlag |= (args.KeyData == (Keys.Return | Keys.Alt)); }; // Alt+Enter

        mForm.Show();
        mForm.Activate();

        try { mForm.Icon = Icon.ExtractAssociatedIcon(Process.GetCurrentProcess().MainModule.FileName); }
        catch { }

        // The native bridge receives the window handle, and the canvas is created after it.
        // UpdateWindow then sizes the render target to the client area.
        FWBridgePCInit(mForm.Handle);
        CanvasPC.Init();
        UpdateWindow();

        // Full screen is only requested here and is applied on the first pass of Run.
        if (UserProfile.Get.GetBool("fullscreen", false)) SwitchFullScreen();
        else if (UserProfile.Get.GetBool("maximized", false))
        {
            mForm.WindowState = FormWindowState.Maximized;
        }
    }

    private void UpdateWindow()
    {
        Canvas.Get.SetRenderTargetSize(new Vector2F(mForm.ClientSize.Width, mForm.ClientSize.Height));
        SetRenderWindowForCanvas(Vector2F.Zero, Canvas.Get.RenderTargetSize);
    }

    public void Run()
    {
        while (true)
        {
            // Flags set by form events are applied after Advance and before Render. When the loop
            // must end, the break skips Render.
            Advance();

            if (mPositionFlag)
            {
                // Maximized and minimized coordinates aren't stored, so restoring goes back to the
                // last normal position.
                if (mForm.WindowState == FormWindowState.Normal)
                {
                    UserProfile.Get.SetValue("wndX", mForm.Location.X);
                    UserProfile.Get.SetValue("wndY", mForm.Location.Y);
                }
                mPositionFlag = false;
            }

            if (mResizeFlag)
            {
                UpdateWindow();
                mResizeFlag = false;

                // Minimizing leaves the stored maximized flag alone, so it survives a trip to the
                // taskbar. Size is stored only for a normal window.
                if (mForm.WindowState != FormWindowState.Minimized)
                    UserProfile.Get.SetValue("maximized", mForm.WindowState == FormWindowState.Maximized);
                if (mForm.WindowState == FormWindowState.Normal)
                {
                    UserProfile.Get.SetValue("wndW", mForm.ClientSize.Width);
                    UserProfile.Get.SetValue("wndH", mForm.ClientSize.Height);
                }
            }

            if (mFullScreenFlag)
            {
                if (mForm.FormBorderStyle != FormBorderStyle.None)
                {
                    // Entering full screen removes the border and maximizes. It records whether
                    // the window was already maximized, so leaving full screen restores that state
                    // instead of always returning to normal.
                    mWasMaximized = mForm.WindowState == FormWindowState.Maximized;
                    mForm.FormBorderStyle = FormBorderStyle.None;
                    mForm.WindowState = FormWindowState.Maximized;
                }
                else
                {
                    mForm.FormBorderStyle = FormBorderStyle.Sizable;
                    mForm.WindowState = mWasMaximized ? FormWindowState.Maximized : FormWindowState.Normal;
                }
                UpdateWindow();
                mFullScreenFlag = false;
                UserProfile.Get.SetValue("fullscreen", mForm.FormBorderStyle == FormBorderStyle.None);
            }

            if (mBreakLoop)
                break;

            Render();
        }
    }

    public override void Quit()
    {
        // Only sets a flag. The loop ends after the current pass's flag handling, without
        // rendering.
        mBreakLoop = true;
    }

    public override void SwitchFullScreen()
    {
        mFullScreenFlag = true;
    }
}
