/*
 * Checks that the window's client size, position and full-screen state survive a restart through
 * the user profile, and that Alt+Enter toggles a borderless full screen.
 */
using System.Drawing;
using System.Windows.Forms;
using Xunit;

public class WindowTests
{
    /// <summary>
    /// Every start shares this working directory and its Processes.state file, so restarts run the
    /// same setup.
    /// </summary>
    static readonly string Work = ProgramHarness.WorkDir("Processes.state", "@BaseProcess\n@Loop\n@1\n%\n");

    // Runs CorePC's own frame loop, which applies the window's changes, until a timeout quits it.
    static void RunFor(float seconds)
    {
        // The timeout calls Quit, which is the only thing that makes the blocking Run call return.
        Core.Get.Processes[0].ScheduleTimeOut(seconds, Core.Get.Quit);
        CorePC.Get.Run();
    }

    [Fact]
    public void WindowGeometryAndFullScreenAreSavedAndRestoredAtTheNextStart()
    {
        ProgramHarness.Start(Work);
        ProgramHarness.Window.ClientSize = new Size(640, 360);
        ProgramHarness.Window.Location = new Point(30, 40);
        RunFor(0.3f);

        // Keeping the user directory lets this start read the profile that the previous run saved.
        ProgramHarness.Start(Work, keepUserDir: true);
        Assert.Equal(new Size(640, 360), ProgramHarness.Window.ClientSize);
        Assert.Equal(new Point(30, 40), ProgramHarness.Window.Location);
        // The default passed is true, so reading false proves that a saved value was found.
        Assert.False(UserProfile.Get.GetBool("maximized", true));
        ProgramHarness.KeyDown(Keys.Return | Keys.Alt);
        RunFor(0.3f);
        Assert.Equal(FormBorderStyle.None, ProgramHarness.Window.FormBorderStyle);

        ProgramHarness.Start(Work, keepUserDir: true);
        RunFor(0.3f);
        Assert.Equal(FormBorderStyle.None, ProgramHarness.Window.FormBorderStyle);
        ProgramHarness.KeyDown(Keys.Return | Keys.Alt);
        RunFor(0.3f);
        Assert.Equal(FormBorderStyle.Sizable, ProgramHarness.Window.FormBorderStyle);
        // Leaving full screen restores the windowed size that was saved before.
        Assert.Equal(new Size(640, 360), ProgramHarness.Window.ClientSize);
        Assert.False(UserProfile.Get.GetBool("fullscreen", true));
    }
}
