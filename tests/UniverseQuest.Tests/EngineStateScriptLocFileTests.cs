/*
 * Exercises state save and load, scripts, localisation, the user profile and file storage through
 * a started engine. StartMain writes resource, process and element state files built with Obj,
 * then starts the engine with a handler that records each script callback in a static list,
 * cleared on every start. Tests then read elements back by name and check the files left in the
 * working folder and the user folder.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

/// <summary>The engine's state save and load, scripts, localisation and profile, files.</summary>
public class EngineStateScriptLocFileTests
{
    /// <summary>A test's own handler, as a game supplies one: it records the script's code callbacks.</summary>
    class RecordingHandler : EventHandler
    {
        public static readonly List<string> Calls = new List<string>();
        public override void ScriptCallback(string name, BaseObject sender, string[] parameters)
        {
            // Each call is stored as name(params)sender, for example Done(a b)Btn. Null parameters
            // give empty brackets.
            Calls.Add(name + "(" + (parameters == null ? "" : string.Join(" ", parameters)) + ")" + sender.Name);
            // A Spawn callback creates a process while the script runs, which the click test uses
            // to check adding a process during the frame.
            if (name == "Spawn") new BaseProcess();
        }
    }

    class RecordingFactory : EventHandlerFactory
    {
        public override EventHandler Create() { return new RecordingHandler(); }
    }

    /// <summary>One state file object block: type, name, id, then property/value pairs.</summary>
    static string Obj(string type, string name, int id, params string[] propVals)
    {
        // Obj("GuiText", "Label", 3, "Text", "hello") gives @GuiText, @Label, @3, #Text, $hello
        // and % on six lines.
        string s = "@" + type + "\n@" + name + "\n@" + id + "\n";
        // Pairs are read two at a time, so a trailing name with no value is dropped.
        for (int i = 0; i + 1 < propVals.Length; i += 2)
            s += "#" + propVals[i] + "\n$" + propVals[i + 1] + "\n";
        return s + "%\n";
    }

    /// <summary>
    /// Starts the engine on the font resource "Font" (id 1) plus the given resources, one process "Main"
    /// (id 2) holding the given elements, and the given extra files; returns the working folder.
    /// </summary>
    static string StartMain(string resources, string elements, params string[] files)
    {
        // The font block comes first, and the caller's resources follow in the same
        // Resources.state.
        string dir = ProgramHarness.WorkDir(new[] {
            "Resources.state", Obj("FontResource", "Font", 1) + resources,
            "Processes.state", Obj("BaseProcess", "Main", 2),
            "Elements{Main-2}.state", elements }.Concat(files).ToArray());
        RecordingHandler.Calls.Clear();
        ProgramHarness.Start(dir, false, new RecordingFactory());
        return dir;
    }

    static GuiText Text(string name) { return ProgramHarness.El<GuiText>(name); }

    // State files -------------------------------------------------------------------------------

    [Fact]
    public void SerializeWritesTheStateFilesAndDeserializeRestoresObjectsPropertiesAndReferences()
    {
        string dir = StartMain("", Obj("GuiText", "Label", 3, "PageId", "5", "FontId", "1", "Text", "hello")
            + Obj("Page", "Pg", 5, "Visible", "true") + Obj("GuiText", "Temp", 9));
        GuiText label = Text("Label");
        label.Text = "saved";
        label.PosX = 12.5f;
        // Temp is removed before saving, so it is absent after reload while its id 9 stays in use.
        Core.Get.Processes[0].RemoveElement(Text("Temp"));

        // Serialize must leave all four state files in the working folder.
        Core.Get.Serialize();
        foreach (string f in new[] { "Resources.state", "Processes.state", "Elements{Main-2}.state", "Id.state" })
            Assert.True(File.Exists(Path.Combine(dir, f)), f);

        // Deserialize(false) rebuilds the objects from those files, so the label comes back as a
        // new instance carrying the saved values.
        Core.Get.Deserialize(false);
        GuiText loaded = Text("Label");
        Assert.NotSame(label, loaded);
        // Both changed values and both references survive: PageId 5 and FontId 1.
        Assert.Equal(new object[] { "saved", 12.5f, 5, 1 }, new object[] { loaded.Text, loaded.PosX, loaded.PageId.id, loaded.FontId.id });
        // The page lists the loaded label among the objects referencing it, so back-references are
        // rebuilt too.
        Assert.Contains(loaded, ProgramHarness.El<Page>("Pg").ReferencingObjects);
        Assert.Null(Text("Temp"));
        // The removed element's id 9 stays taken: Id.state carries the counter past it.
        Assert.True(new GuiText().Id > 9);
    }

    [Fact]
    public void StateFileReferencesResolveAfterLoadingAndBadBlocksAreDropped()
    {
        // Fwd points its page at Pg (5), which is read after it, its font at Ghost (4) of an
        // unknown type, and its scroll area at Pg. Late follows a garbage line.
        StartMain("", Obj("GuiText", "Fwd", 3, "PageId", "5", "FontId", "4", "ScrollAreaId", "5")
            + Obj("NoSuchType", "Ghost", 4, "Text", "x") + Obj("Page", "Pg", 5)
            + "garbage\n" + Obj("Page", "Late", 6));
        GuiText fwd = Text("Fwd");
        // A later element resolves once every file is read; a wrong-typed or missing target stays unset.
        Assert.Equal(new[] { 5, -1, -1 }, new[] { fwd.PageId.id, fwd.FontId.id, fwd.ScrollAreaId.id });
        // A block of an unknown type creates no object.
        Assert.Null(Core.Get.GetBaseObject("Ghost"));
        // A line with no tag stops the file; what was read before it stays.
        Assert.Null(Core.Get.GetElement("Late"));
    }

    // Scripts -----------------------------------------------------------------------------------

    [Fact]
    public void AnEventRunsTheScriptFunctionOfItsName()
    {
        // In the script, ^ starts a comment, @Name opens a function and % closes it. # lines set a
        // property from a $ literal or from another object's # property, * calls a script function
        // with arguments, and > calls the handler's ScriptCallback. Move's :obj and :y are
        // replaced by its arguments, so *Move(Label 42) sets Label.PosY to 42.
        StartMain(Obj("ScriptResource", "Script", 6, "File", "Script.txt"),
            Obj("GuiButton", "Btn", 3, "EventClick", "Go") + Obj("GuiText", "Label", 4, "PosX", "7"),
            "Script.txt", "^ a comment\n@Go\n#Label.Text=$clicked\n#Btn.PosY=#Label.PosX\n*Move(Label 42)\n>Done(a b)\n>Spawn()\n%\n\n"
                + "@Move(:obj :y)\n#:obj.PosY=$:y\n%\n");
        GuiButton btn = ProgramHarness.El<GuiButton>("Btn");
        // Clicked, the event runs inside the frame's process loop, where the callback adds a process.
        ProgramHarness.Click(btn);
        // Main plus the process that Spawn created.
        Assert.Equal(2, Core.Get.Processes.Length);
        Assert.Equal("clicked", Text("Label").Text);
        Assert.Equal(new[] { 7f, 42f }, new[] { btn.PosY, Text("Label").PosY });
        Assert.Equal(new[] { "Done(a b)Btn", "Spawn()Btn" }, RecordingHandler.Calls);
        // None of these lines may log an error.
        Assert.False(ProgramHarness.LoggedError);
    }

    [Fact]
    public void ScriptMacrosExpandAndBadLinesAreRefused()
    {
        // In Run, !n and !x stand for the sender, as >Cb(!n) giving Cb(Label) shows. $&3_5& gives
        // a number from 3 to 5, and && gives a single &. Nobody names no object and &x& fails
        // pre-processing; each logs an error while the rest of the function still runs.
        StartMain(Obj("ScriptResource", "Script", 6, "File", "Script.txt"), Obj("GuiText", "Label", 3),
            "Script.txt", "@Run\n#!n.UserInt=$&3_5&\n#!x.UserString=$a&&b\n#Nobody.Text=$x\n#Label.Text=$&x&\n>Cb(!n)\n%\n"
                + "@Next\nnot a line\n%\n@Lost\n%\n");
        // A line that does not parse stops loading: functions before it stay, later ones are lost.
        Assert.False(Core.Get.GetResource<ScriptResource>("Script").Ok);
        Assert.False(Script.Get.HasFunction("Lost"));
        GuiText label = Text("Label");
        // The event is raised directly, with label as sender, outside any frame.
        EventHandler.Get.Event("Run", label);
        Assert.InRange(label.UserInt, 3, 5);
        Assert.Equal(new[] { "a&b", "Text" }, new[] { label.UserString, label.Text });
        Assert.Equal(new[] { "Cb(Label)Label" }, RecordingHandler.Calls);
        string log = ProgramHarness.Log.ToString();
        Assert.Contains("! ERROR ! (Script function: Run): Object to set parse error", log);
        Assert.Contains("! ERROR ! (Script function: Run): Pre-process error", log);
    }

    // Localisation ------------------------------------------------------------------------------

    const string LocJson = "[{\"en\":1,\"fr\":2,\"de\":3},{\"lkHi\":\"Hello\",\"lkBye\":\"Bye\",\"lkN\":\"% left\"},"
        + "{\"lkHi\":\"Bonjour\"},{\"lkHi\":\"Hallo\"}]";

    [Fact]
    public void LanguagesSwitchWithFallbackAndTheProfilePersistsAcrossARestart()
    {
        string dir = StartMain("", "", "loc.json", LocJson);
        // The first JSON object maps language codes to the later entries: fr picks the third,
        // whose lkHi is Bonjour. Keys it lacks, such as lkBye, fall back to the English Bye.
        Assert.True(Loc.Get.SetLanguage("fr"));
        Assert.Equal(new[] { "Bonjour", "Bye" }, new[] { Loc.L("lkHi"), Loc.L("lkBye") });
        // NextLang steps from fr to de.
        Loc.Get.NextLang();
        Assert.Equal("Hallo", Loc.L("lkHi"));
        UserProfile.Get.SetValue("score", 7);
        UserProfile.Get.SetValue("sound", true);

        // Restarting on the same folder must bring back the language, score and sound flag from
        // the profile saved in the user folder.
        ProgramHarness.Start(dir, true, new RecordingFactory());
        Assert.Equal("de", Loc.Get.Lang);
        Assert.Equal(7, UserProfile.Get.GetInt("score", 0));
        Assert.True(UserProfile.Get.GetBool("sound", false));
        Assert.True(File.Exists(Path.Combine(ProgramHarness.UserDir, "UniverseQuest", "prof.data")));
    }

    [Fact]
    public void LocKeyFormsAndLanguageChecks()
    {
        StartMain("", "", "loc.json", LocJson);
        Assert.False(Loc.Get.SetLanguage("xx"));
        Assert.Equal("en", Loc.Get.Lang);
        // A _ suffix is appended after the text, ^ upper-cases it, and &3 fills the % placeholder.
        // A missing key comes back as the bare key, not upper-cased, still with its suffix.
        Assert.Equal(new[] { "Hello:", "HELLO", "3 left", "lkMissing!" },
            new[] { Loc.L("lkHi_:"), Loc.L("^lkHi"), Loc.L("lkN&3"), Loc.L("^lkMissing_!") });
        // Three steps through three languages come back to the first.
        for (int i = 0; i < 3; i++)
            Loc.Get.NextLang();
        Assert.Equal("en", Loc.Get.Lang);
    }

    // Files -------------------------------------------------------------------------------------

    [Fact]
    public void FilesAreWrittenAndReadPlainAndEncodedAndJsonIsChangedAndSaved()
    {
        string dir = StartMain("", "");
        FileIO io = FileIO.Get;
        // The first flag picks the storage: false writes into the working folder, true under
        // UniverseQuest in the user folder.
        io.WriteTextFile("d/a.txt", false, false, "one\ntwo");
        io.WriteTextFile("u.txt", true, false, "user");
        io.WriteBinaryFile("d/b.bin", new byte[] { 1, 2, 250 });
        Assert.Equal(new[] { "one\ntwo", "user" }, new[] { io.ReadTextFile("d/a.txt", false), io.ReadTextFile("u.txt", true) });
        Assert.True(File.Exists(Path.Combine(ProgramHarness.UserDir, "UniverseQuest", "u.txt")));

        // DirectoryEAuto writes one encoded copy per file of the folder into edat, and no copy's
        // text equals a plain file's text.
        io.DirectoryEAuto("d");
        string[] plain = { File.ReadAllText(Path.Combine(dir, "d/a.txt")), File.ReadAllText(Path.Combine(dir, "d/b.bin")) };
        string[] encoded = Directory.GetFiles(Path.Combine(dir, "edat")).Select(File.ReadAllText).ToArray();
        Assert.Equal(2, encoded.Length);
        Assert.Empty(encoded.Intersect(plain));
        // With the plain files gone, the plain names read the encoded copies back.
        Directory.Delete(Path.Combine(dir, "d"), true);
        Assert.Equal("one\ntwo", io.ReadTextFile("d/a.txt", false));
        Assert.Equal(new byte[] { 1, 2, 250 }, io.ReadBinaryFile("d/b.bin"));

        var json = new JsonReadWrite("t.json", false);
        json.NewDictionary();
        json.SetValueForKey(0, "k", "v");
        json.SetValueForKey(0, "n", 3);
        Assert.True(json.Save("t.json"));
        var back = new JsonReadWrite("t.json", false);
        Assert.Equal(new object[] { "v", 3 }, new object[] { back.StringForKey(0, "k"), back.IntForKey(0, "n") });
        // An encoded file in user storage is found again.
        var scores = new JsonReadWrite("scores.json", true);
        scores.NewDictionary();
        scores.SetValueForKey(0, "k", "v");
        scores.Save("scores.json");
        Assert.Equal("v", new JsonReadWrite("scores.json", true).StringForKey(0, "k"));
    }

    [Fact]
    public void AnEncodedCopyShadowsThePlainFileAndIsDeletedFirst()
    {
        StartMain("", "", "s.txt", "old", "t.json", "[{\"f\":0.5,\"b\":true,\"s\":5}]");
        FileIO io = FileIO.Get;
        // FileEText makes an encoded copy of s.txt holding "old". From then on reads prefer that
        // copy, even after the plain file is rewritten.
        io.FileEText("s.txt");
        io.WriteTextFile("s.txt", false, false, "new");
        Assert.Equal("old", io.ReadTextFile("s.txt", false));
        // Each DeleteFile removes one copy, the encoded one first. After the second delete, reads
        // give null and OpenFileR gives -1.
        Assert.True(io.DeleteFile("s.txt", false));
        Assert.Equal("new", io.ReadTextFile("s.txt", false));
        Assert.True(io.DeleteFile("s.txt", false));
        Assert.Null(io.ReadTextFile("s.txt", false));
        Assert.Equal(-1, io.OpenFileR("s.txt"));

        io.WriteTextFile("dd/x.txt", false, false, "x");
        Assert.True(io.DeleteDirectory("dd", false));
        Assert.False(Directory.Exists("dd"));

        // JsonRead reads the working folder; a number is no string, and a bad file gives no reader.
        JsonRead read = JsonRead.GetJsonRead("t.json");
        // s holds the number 5, so StringForKey returns an empty string rather than "5".
        Assert.Equal(new object[] { 0.5f, true, "" }, new object[] { read.FloatForKey(0, "f"), read.BoolForKey(0, "b"), read.StringForKey(0, "s") });
        Assert.Null(JsonRead.GetJsonRead("s.txt"));
    }
}
