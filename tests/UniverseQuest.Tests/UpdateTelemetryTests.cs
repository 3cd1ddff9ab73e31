/*
 * Drives the whole program through ProgramHarness to check how it handles the server's version
 * answer and when it sends the session record. Each test starts the program, waits on polled
 * conditions or a simulated number of seconds, then reads GUI elements, private fields and the log
 * files the harness exposes. Waiting matters because the version answer, the button fade and the
 * page transitions only finish over later frames.
 */
using System.IO;
using System.Linq;
using Xunit;

public class UpdateTelemetryTests
{
    // UniverseQuest's loop nulls the version buffer once it has handled the server's answer.
    static void WaitForVersionAnswer()
    {
        ProgramHarness.Until(() => ProgramHarness.Field(UniverseQuest.Get, "mServerVersion") == null);
        Assert.Null(ProgramHarness.Field(UniverseQuest.Get, "mServerVersion"));
    }

    static string[] Lines(string file, string expected)
    {
        // Polls until the expected text is present so the read does not race the write, then
        // returns every line so callers can also prove that nothing else was written.
        ProgramHarness.Until(() => File.ReadAllText(file).Contains(expected));
        return File.ReadAllLines(file);
    }

    [Fact]
    public void NewerVersionFadesInTheUpdateButtonWhoseDialogOpensTheDownloadAndQuits()
    {
        ProgramHarness.Start(serverVersion: "20990101");
        WaitForVersionAnswer();
        GuiButton update = ProgramHarness.El<GuiButton>("UpdateButton");
        Assert.True(update.Visible);
        Assert.EndsWith("(" + Loc.L("lkUpdateAvailable") + ")", ProgramHarness.El<GuiText>("VersionString").Text);
        // The button fades in, so its alpha only reaches 1 after enough simulated time has passed.
        ProgramHarness.Seconds(1.6f);
        Assert.Equal(1f, update.Alpha);

        ProgramHarness.Click(update);
        // The page transition needs this much time before the dialog counts as visible.
        ProgramHarness.Seconds(1.2f);
        Page dialog = ProgramHarness.El<Page>("YesNoDialogPage");
        Assert.True(dialog.Visible);
        // The dialog's process is drawn last, over UniverseQuest's background.
        Assert.Equal("GameUtils", Core.Get.Processes[0].Name);
        Assert.False(ProgramHarness.El<Page>("PageMainMenu").Visible);
        Assert.Equal(Loc.L("lkUpdateDialog"), ProgramHarness.El<GuiText>("YesNoDialogText").Text);

        // Choosing No must hide the dialog and bring the main menu back without opening anything.
        ProgramHarness.Click(ProgramHarness.El<GuiButton>("YesNoDialogNoButton"));
        ProgramHarness.Seconds(1.2f);
        Assert.False(dialog.Visible);
        Assert.True(ProgramHarness.El<Page>("PageMainMenu").Visible);

        ProgramHarness.Click(update);
        ProgramHarness.Seconds(1.2f);
        ProgramHarness.Click(ProgramHarness.El<GuiButton>("YesNoDialogYesButton"));
        Assert.Equal(new[] { "https://apps.example/universequest" }, Lines(ProgramHarness.OpenedLog, "universequest"));
        // Choosing Yes also sets CorePC's loop-break flag, so the program quits after opening the
        // download.
        Assert.True((bool)ProgramHarness.Field(CorePC.Get, "mBreakLoop"));
    }

    [Theory]
    [InlineData("20210208")]
    [InlineData("2099o101")]
    [InlineData("2099010")]
    public void AnEqualOlderOrMalformedVersionChangesNothing(string answer)
    {
        ProgramHarness.Start(serverVersion: answer);
        WaitForVersionAnswer();
        // Extra frames give a wrongly accepted answer time to show the button before the check.
        ProgramHarness.Frames(2);
        Assert.False(ProgramHarness.El<GuiButton>("UpdateButton").Visible);
        Assert.EndsWith("(" + Loc.L("lkUpToDate") + ")", ProgramHarness.El<GuiText>("VersionString").Text);
    }

    [Fact]
    public void SessionIsSentOnceAtStartAndNotAgainAfterALanguageSwitch()
    {
        ProgramHarness.Start();
        Assert.Equal(new[] { "Q016Session" }, Lines(ProgramHarness.TelemetryLog, "Q016Session"));
        ProgramHarness.Click(ProgramHarness.El<GuiButton>("BtnLangFR"));
        ProgramHarness.Seconds(1f);
        Assert.Equal("fr", Loc.Get.Lang);
        // Comparing the whole file, and not just searching it, proves that the switch appended no
        // second session line.
        Assert.Equal(new[] { "Q016Session" }, File.ReadAllLines(ProgramHarness.TelemetryLog));
    }
}
