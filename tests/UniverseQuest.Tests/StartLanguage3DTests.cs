/*
 * Starts the game on the shipped data through ProgramHarness and checks three things: the main
 * menu right after start, the switch to French, and the 3D scene toggle. Each test calls Start and
 * then runs two frames before reading any element, so that the menu is built and laid out. The
 * tests share the engine's singletons and depend on the harness running them one at a time. The
 * French test then starts again with keepUserDir, which reuses the profile the first run wrote, to
 * check that the language choice persists.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using static ProgramHarness;

/// <summary>The start, the language switch and the 3D prototype, on the shipped data.</summary>
public class StartLanguage3DTests
{
    [Fact]
    public void StartShowsTheMainMenuWithoutErrors()
    {
        Start();
        Frames(2);

        string lang = Loc.Get.Lang.ToUpper();
        // Checks that the key resolves to a text other than its own name, so that the version line
        // below is compared with real localized words.
        Assert.NotEqual("lkUpToDate", Loc.L("lkUpToDate"));
        Assert.Equal(Loc.L("lkVersion") + " 0.1.6 [2021-02] (" + Loc.L("lkUpToDate") + ")", El<GuiText>("VersionString").Text);
        // The selector rectangle sits on the button of the current language, whose name is built
        // from the uppercased code: en gives BtnLangEN.
        Assert.Equal(El<GuiButton>("BtnLang" + lang).Position, El<GuiRect>("LangSelector").Position);
        string[] lines = File.ReadAllLines("WhatsNew" + lang + ".txt");
        // Line i of the language's WhatsNew file must appear in the element
        // WhatsNewTextBoxText{i}, and no element may exist past the last line.
        Assert.Equal(lines, lines.Select((l, i) => El<GuiText>("WhatsNewTextBoxText" + i).Text));
        Assert.Null(El<GuiText>("WhatsNewTextBoxText" + lines.Length));
        Assert.True(El<BackgroundFX>("BackgroundFX").Priority < El<GuiButton>("BtnMissions").Priority);
        Assert.False(El<GuiButton>("MM3DProtoButton").Visible);
        Assert.False(LoggedError, Log.ToString());
    }

    [Fact]
    public void LanguageButtonSwitchesToFrenchRestartsAndTheNextStartKeepsIt()
    {
        Start();
        Frames(2);
        Assert.Equal("en", Loc.Get.Lang);
        Page menu = El<Page>("PageMainMenu");

        // Clicking the language already in use must not rebuild the menu, so the same page
        // instance is still registered.
        Click(El<GuiButton>("BtnLangEN"));
        Frames(2);
        Assert.Same(menu, El<Page>("PageMainMenu"));

        // Switching to French sets the softRestart global and replaces the page object.
        Click(El<GuiButton>("BtnLangFR"));
        Frames(2);
        Assert.NotSame(menu, El<Page>("PageMainMenu"));
        Assert.True(Core.Get.GetGlobal<bool>("softRestart"));
        AssertFrench();
        // The choice is written to the profile in the user folder, which the keepUserDir start
        // below reads back.
        Assert.Contains("\"lang\":\"fr\"", File.ReadAllText(Path.Combine(UserDir, "UniverseQuest", "prof.data")));

        Start(keepUserDir: true);
        Frames(2);
        AssertFrench();
        Assert.False(LoggedError, Log.ToString());
    }

    static void AssertFrench()
    {
        Assert.Equal("fr", Loc.Get.Lang);
        // These are values of dictionary 1 that dictionary 2 lacks; the test treats them as
        // English-only strings that must no longer be shown anywhere.
        var english = Loc.Get.DictionaryAtIndex(1).Values.Except(Loc.Get.DictionaryAtIndex(2).Values);
        // Collects the text of every GuiText or GuiButton in all processes; any other element
        // yields null.
        var texts = Core.Get.Processes.SelectMany(p => p.Elements).Select(e => (e as GuiText)?.Text ?? (e as GuiButton)?.Text);
        Assert.Empty(texts.Intersect(english.Cast<string>()));
        Assert.Equal("Version 0.1.6 [2021-02] (à jour)", El<GuiText>("VersionString").Text);
        Assert.Equal(El<GuiButton>("BtnLangFR").Position, El<GuiRect>("LangSelector").Position);
        Assert.Equal(File.ReadLines("WhatsNewFR.txt").First(), El<GuiText>("WhatsNewTextBoxText0").Text);
    }

    [Fact]
    public void ThreeDButtonTogglesTheSceneWhoseCameraMovesWithArrowsAndMouse()
    {
        Start();
        Frames(2);
        FW3DScene scene = Core.Get.GetElement<FW3DScene>();
        GuiButton button = El<GuiButton>("MM3DProtoButton");
        // The 3D button is hidden after start, so it is made visible for the click to reach it.
        button.Visible = true;
        Click(button);
        Assert.True(scene.Active);

        Vector3F pos = Camera(scene, "mCamPos");
        // Holding Left for 0.1 s of game time must lower the camera position's x.
        KeyDown(Keys.Left);
        Seconds(0.1f);
        KeyUp(Keys.Left);
        Assert.True(Camera(scene, "mCamPos").x < pos.x);

        // Raw mouse motion is set inside the window's message pumping, as RawInputForm does for
        // WM_INPUT (which the stand-in bridge reports as no motion).
        Vector3F dir = Camera(scene, "mCamDir");
        PropertyInfo mouseMove = typeof(Input).GetProperty("MouseMove");
        // A horizontal move of 200 must change the x of the camera direction.
        Window.BeginInvoke(new Action(() => mouseMove.SetValue(Input.Get, new Vector2F(200, 0))));
        Frames();
        Assert.NotEqual(dir.x, Camera(scene, "mCamDir").x);

        // A second click on the same button deactivates the scene.
        Click(button);
        Assert.False(scene.Active);
    }

    static Vector3F Camera(FW3DScene scene, string field)
    {
        return (Vector3F)Field(scene, field);
    }
}
