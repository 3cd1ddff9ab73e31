/*
 * Feeds Windows Forms events and native raw input into the shared Input state. RawInputForm
 * catches message 255 in its window procedure and passes the message's LParam to the native
 * bridge, which returns relative mouse motion. InputPC subscribes to the same form's mouse and key
 * events and maps buttons and a fixed key table onto Input's press and release calls. FireEvents
 * pumps the form's message queue, so these handlers and the window procedure run during that call.
 */
using System;
using System.Collections.Generic;

using System.Runtime.InteropServices;
using System.Windows.Forms;

public class RawInputForm : Form
{
    [DllImport("FWBridge.dll", EntryPoint = "RawInputProcess", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
    public static extern void RawInputProcess(IntPtr rawInputHandle, int[] mouseMove);

    protected override void WndProc(ref Message m)
    {
        // The native call writes x and y motion into the two-element array, and each such message
        // replaces MouseMove rather than adding to it. base.WndProc still runs for every message,
        // so the form keeps its normal behaviour.
        if (m.Msg == 255)
        {
            int[] mouseMove = new int[2];
            RawInputProcess(m.LParam, mouseMove);
            Input.Get.MouseMove = new Vector2F(mouseMove[0], mouseMove[1]);
        }
        base.WndProc(ref m);
    }
}

public class InputPC : Input
{
    [DllImport("FWBridge.dll", EntryPoint = "RawInputInit", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
    public static extern bool RawInputInit();

    /// <summary>
    /// Creates the singleton and subscribes it to the form's events, then asks the native bridge to
    /// start raw input.
    /// </summary>
    public static void Init(RawInputForm form)
    {
        sInstance = new InputPC();
        ((sInstance) as InputPC).HookInput(form);
        RawInputInit();
    }

    private void HookInput(System.Windows.Forms.Form form)
    {
        form.MouseMove += new MouseEventHandler(MouseMoveCallback);
        form.MouseDown += new MouseEventHandler(MouseDownCallback);
        form.MouseUp += new MouseEventHandler(MouseUpCallback);
        form.KeyDown += new KeyEventHandler(KeyDownCallback);
        form.KeyUp += new KeyEventHandler(KeyUpCallback);
    }

    private void MouseMoveCallback(object sender, System.Windows.Forms.MouseEventArgs e)
    {
        // MouseEventArgs gives the position in the form's client coordinates.
        CursorPos = new Vector2F(e.X, e.Y);
    }

    private void MouseDownCallback(object sender, System.Windows.Forms.MouseEventArgs e)
    {
        // Only the left and right buttons are forwarded; other buttons are ignored.
        if (e.Button == System.Windows.Forms.MouseButtons.Left)
            RegisterPress();
        if (e.Button == System.Windows.Forms.MouseButtons.Right)
            RegisterRightPress();
    }

    private void MouseUpCallback(object sender, System.Windows.Forms.MouseEventArgs e)
    {
        if (e.Button == System.Windows.Forms.MouseButtons.Left)
            RegisterRelease();
        if (e.Button == System.Windows.Forms.MouseButtons.Right)
            RegisterRightRelease();
    }

    /// <summary>
    /// Keys not listed here never reach Input. Top-row digits map to N0–N9, and numeric keypad keys
    /// are not listed.
    /// </summary>
    private readonly Dictionary<Keys, InputKey> mKeyMap = new Dictionary<Keys, InputKey>()
    {
        { Keys.A, InputKey.A },
        { Keys.B, InputKey.B },
        { Keys.C, InputKey.C },
        { Keys.D, InputKey.D },
        { Keys.E, InputKey.E },
        { Keys.F, InputKey.F },
        { Keys.G, InputKey.G },
        { Keys.H, InputKey.H },
        { Keys.I, InputKey.I },
        { Keys.J, InputKey.J },
        { Keys.K, InputKey.K },
        { Keys.L, InputKey.L },
        { Keys.M, InputKey.M },
        { Keys.N, InputKey.N },
        { Keys.O, InputKey.O },
        { Keys.P, InputKey.P },
        { Keys.Q, InputKey.Q },
        { Keys.R, InputKey.R },
        { Keys.S, InputKey.S },
        { Keys.T, InputKey.T },
        { Keys.U, InputKey.U },
        { Keys.V, InputKey.V },
        { Keys.W, InputKey.W },
        { Keys.X, InputKey.X },
        { Keys.Y, InputKey.Y },
        { Keys.Z, InputKey.Z },
        { Keys.D1, InputKey.N1 },
        { Keys.D2, InputKey.N2 },
        { Keys.D3, InputKey.N3 },
        { Keys.D4, InputKey.N4 },
        { Keys.D5, InputKey.N5 },
        { Keys.D6, InputKey.N6 },
        { Keys.D7, InputKey.N7 },
        { Keys.D8, InputKey.N8 },
        { Keys.D9, InputKey.N9 },
        { Keys.D0, InputKey.N0 },
        { Keys.F1, InputKey.F1 },
        { Keys.F2, InputKey.F2 },
        { Keys.F3, InputKey.F3 },
        { Keys.F4, InputKey.F4 },
        { Keys.F5, InputKey.F5 },
        { Keys.F6, InputKey.F6 },
        { Keys.F7, InputKey.F7 },
        { Keys.F8, InputKey.F8 },
        { Keys.F9, InputKey.F9 },
        { Keys.F10, InputKey.F10 },
        { Keys.F11, InputKey.F11 },
        { Keys.F12, InputKey.F12 },
        { Keys.Oemtilde, InputKey.Accent },
        { Keys.OemMinus, InputKey.Minus },
        { Keys.Oemplus, InputKey.Equals },
        { Keys.OemOpenBrackets, InputKey.LBracket },
        { Keys.OemCloseBrackets, InputKey.RBracket },
        { Keys.OemSemicolon, InputKey.Semicolon },
        { Keys.OemQuotes, InputKey.Quote },
        { Keys.OemPipe, InputKey.Backslash },
        { Keys.Oemcomma, InputKey.Comma },
        { Keys.OemPeriod, InputKey.Period },
        { Keys.OemQuestion, InputKey.Slash },
        { Keys.Space, InputKey.Space },
        { Keys.Escape, InputKey.Escape },
        { Keys.Back, InputKey.Backspace },
        { Keys.Tab, InputKey.Tab },
        { Keys.Return, InputKey.Enter },
        { Keys.Capital, InputKey.CapsLock },
        { Keys.ShiftKey, InputKey.Shift },
        { Keys.ControlKey, InputKey.Ctrl },
        { Keys.Up, InputKey.Up },
        { Keys.Left, InputKey.Left },
        { Keys.Down, InputKey.Down },
        { Keys.Right, InputKey.Right },
        { Keys.Insert, InputKey.Insert },
        { Keys.Delete, InputKey.Delete },
        { Keys.Home, InputKey.Home },
        { Keys.End, InputKey.End },
        { Keys.Prior, InputKey.PgUp },
        { Keys.Next, InputKey.PgDown }
    };

    /// <summary>
    /// KeyCode has the modifier bits stripped, so Alt+Enter still registers Enter here, while
    /// CorePC's handler sees the full KeyData. Left and right Shift and Ctrl both arrive as
    /// ShiftKey and ControlKey.
    /// </summary>
    private void KeyDownCallback(object sender, System.Windows.Forms.KeyEventArgs e)
    {
        InputKey inputKey = InputKey.None;
        if (mKeyMap.TryGetValue(e.KeyCode, out inputKey))
            RegisterKeyPress(inputKey);
    }

    private void KeyUpCallback(object sender, System.Windows.Forms.KeyEventArgs e)
    {
        InputKey inputKey = InputKey.None;
        if (mKeyMap.TryGetValue(e.KeyCode, out inputKey))
            RegisterKeyRelease(inputKey);
    }

    public override bool CapsLock
    {
        get
        {
            // Reads the keyboard's current lock state, not tracked presses.
            return Control.IsKeyLocked(Keys.Capital);
        }
    }

    protected override void FireEvents()
    {
        // Processes every queued window message, so the callbacks above and raw input handling run
        // inside this call.
        Application.DoEvents();
    }
}
