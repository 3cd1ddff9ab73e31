/*
 * Drives the running engine through ProgramHarness. Each test writes state files into a fresh
 * working folder with State and Start, and starts the engine with a factory whose handler logs
 * every named event into one static list. It then runs frames or engine seconds and asserts on
 * elements fetched by name with El. Because Recorder.Events is static, Start clears it before each
 * run. Timing checks read SystemTime.Time, the engine's own clock, rather than wall time. The
 * collision and snapping tests also use plain Box objects without the engine, and the static using
 * lets El, Click and Seconds be called unqualified.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using static ProgramHarness;

/// <summary>
/// The engine's animation and timers, sound, RT scene, collision, other elements, profiler and
/// pictures, through the engine as the program joins it, on state files each test writes.
/// </summary>
public class EngineElementsTests
{
    /// <summary>A game's event handler that records the events the engine raises.</summary>
    class Recorder : EventHandler
    {
        /// <summary>
        /// Shared between the handler the engine creates and the test reading it. Start clears it
        /// before each run.
        /// </summary>
        public static readonly List<string> Events = new List<string>();
        /// <summary>
        /// Null and empty names are skipped, so the list holds only named events, and every event
        /// is still passed on to the base handler.
        /// </summary>
        public override void Event(string name, BaseObject sender) { if (!string.IsNullOrEmpty(name)) Events.Add(name); base.Event(name, sender); }
    }
    /// <summary>
    /// Start hands this factory to the engine, which creates the Recorder from it.
    /// </summary>
    class RecorderFactory : EventHandlerFactory { public override EventHandler Create() { return new Recorder(); } }

    /// <summary>A game's own box for the collision world.</summary>
    class Box : ISnappable
    {
        public Vector2F Position { get; set; }
        /// <summary>
        /// A fixed 10 by 10 bound whose top-left is Position. It is rebuilt on each read, so moving
        /// Position moves the bound, as the cast tests rely on.
        /// </summary>
        public Bound Bound => Bound.FromPositionAndSize(Position, new Vector2F(10, 10));
        public Box(float x, float y) { Position = new Vector2F(x, y); }
    }

    /// <summary>"Type Name Id | Prop=value | ..." for each object, as a state file.</summary>
    static string State(params string[] objects)
    {
        var sb = new System.Text.StringBuilder();
        foreach (string o in objects)
        {
            // Splitting on '|' gives the head "Type Name Id" first, then one "Prop=value" part per
            // property.
            string[] parts = o.Split('|');
            // Each space-separated head word becomes its own '@' line: "Page PgA 20" writes @Page,
            // @PgA and @20 on three lines.
            sb.Append("@" + string.Join("\n@", parts[0].Trim().Split(' ')) + "\n");
            foreach (string p in parts.Skip(1))
                sb.Append("#" + p.Substring(0, p.IndexOf('=')).Trim() + "\n$" + p.Substring(p.IndexOf('=') + 1).Trim() + "\n");
            // '%' closes the object's block.
            sb.Append("%\n");
        }
        return sb.ToString();
    }

    /// <summary>Starts the engine on one process holding the given elements, with other files (name, content).</summary>
    static void Start(string process, string[] elements, params string[] files)
    {
        // head holds the process's type, name and id, taken only from the part before the first
        // '|'.
        string[] head = process.Split('|')[0].Trim().Split(' ');
        // The list alternates file name and content. The elements file is named after the
        // process's name and id, for example "Elements{Ui-11}.state" for "BaseProcess Ui 11".
        var all = new List<string> { "Processes.state", State(process), "Elements{" + head[1] + "-" + head[2] + "}.state", State(elements) };
        // Extra files follow as further name and content pairs.
        all.AddRange(files);
        // Cleared before the engine starts, so the list keeps only this run's events, including
        // any raised while loading.
        Recorder.Events.Clear();
        ProgramHarness.Start(ProgramHarness.WorkDir(all.ToArray()), false, new RecorderFactory());
        ProgramHarness.Frames();
    }

    /// <summary>Runs frames until done holds (at most 5 s), then 0.1 s more, past the input lock a switch leaves.</summary>
    static void Until(Func<bool> done)
    {
        ProgramHarness.Until(done);
        ProgramHarness.Seconds(0.1f);
    }


    /// <summary>
    /// Moves to the start point, presses, moves to the end and releases there. eachFrame runs after
    /// each of the four steps, so the snapping test can read Input's press and release flags at the
    /// step that sets them.
    /// </summary>
    static void Drag(float x1, float y1, float x2, float y2, Action eachFrame = null)
    {
        ProgramHarness.MoveTo(new Vector2F(x1, y1)); eachFrame?.Invoke();
        ProgramHarness.Press(new Vector2F(x1, y1)); eachFrame?.Invoke();
        ProgramHarness.MoveTo(new Vector2F(x2, y2)); eachFrame?.Invoke();
        ProgramHarness.Release(new Vector2F(x2, y2)); eachFrame?.Invoke();
    }
    /// <summary>
    /// Each key change is followed by frames, so the engine reads the new key state before the next
    /// call.
    /// </summary>
    static void Key(Keys k, bool down) { if (down) ProgramHarness.KeyDown(k); else ProgramHarness.KeyUp(k); ProgramHarness.Frames(); }

    /// <summary>
    /// Checks both components against the same tolerance, 0.01 by default, because positions come
    /// from float arithmetic over frame times.
    /// </summary>
    static void Near(float x, float y, Vector2F v, float tolerance = 0.01f)
    {
        Assert.InRange(v.x, x - tolerance, x + tolerance);
        Assert.InRange(v.y, y - tolerance, y + tolerance);
    }

    /// <summary>
    /// GameUtils with id 10. Its dialog page switcher points at Slide (23) and its dialog button
    /// template at Template (24), both defined in Pages.
    /// </summary>
    const string Utils = "GameUtils GameUtils 10 | DlgPgSwitcher=23 | DlgBtnTemplate=24";
    /// <summary>
    /// PgA starts visible. Fade uses interpolators 30 and 31, Slide uses 32 and 33. Go sits on PgB
    /// and raises "Go". Move animates Target's PosX from 100 to 300 over 0.6 s after a 0.2 s delay
    /// with exponent 2, and raises "Moved" at the end.
    /// </summary>
    static readonly string[] Pages = {
        "Page PgA 20 | Visible=true", "Page PgB 21",
        "PageSwitcherAlpha Fade 22 | Intp1Id=30 | Intp2Id=31 | SwitchTime=0.3",
        "PageSwitcherPos Slide 23 | Intp1Id=32 | Intp2Id=33 | SwitchTime=0.3",
        "GuiButton Template 24 | Visible=false", "TimeOutAction Timer 25 | TimeOut=0.2 | EventName=TimerDone",
        "GuiButton Go 26 | PageId=21 | Position=400, 400 | EventClick=Go",
        "InterpolatorFloat I1 30", "InterpolatorFloat I2 31", "InterpolatorFloat I3 32", "InterpolatorFloat I4 33",
        "GuiText Target 40", "InterpolatorFloat Move 41 | ObjId=40 | Property=PosX | Float1=100 | Float2=300 | Time=0.6 | Delay=0.2 | Exp=2 | StopEvent=Moved" };

    // ---- animation and timers ----

    [Fact]
    public void PagesCrossFadeTimersFireAndTheDialogAnswers()
    {
        Start(Utils, Pages);
        Page a = El<Page>("PgA"), b = El<Page>("PgB");
        // Switch names the outgoing page, then the incoming one. The timer and Later start right
        // after it, so their 0.2 s run alongside the 0.3 s fade.
        El<PageSwitcherAlpha>("Fade").Switch("PgA", "PgB");
        GameUtils.Get.ScheduleEvent("Later", 0.2f);
        // Setting _Run starts the timer element. Although both it and Later wait 0.2 s, the
        // expected order puts TimerDone first.
        El<TimeOutAction>("Timer")._Run = true;
        // Waits both for the fade to hide PgA and for the two timed events.
        Until(() => !a.Visible && Recorder.Events.Count == 2);
        Assert.True(b.Visible && b.Alpha == 1);
        Assert.Equal(new[] { "TimerDone", "Later" }, Recorder.Events);

        int yes = 0;
        // Only a yes callback is given. Showing the dialog is expected to take b off screen, so
        // the test waits for b to hide before reading the page the engine creates as
        // YesNoDialogPage.
        GameUtils.Get.ShowYesNoDialog(b, "Sure?", btn => yes++, null);
        Until(() => !b.Visible);
        Page dialog = El<Page>("YesNoDialogPage");
        Assert.True(dialog.Visible && dialog.RenderOffX == 0 && !b.Visible);
        // A click on the Yes button made for the dialog must run the yes callback exactly once.
        Click(El<GuiButton>("YesNoDialogYesButton"));
        Assert.Equal(1, yes);

        bool faded = false;
        // FadeOut takes a duration and a callback run when the fade ends, and the page must also
        // end up hidden.
        dialog.FadeOut(0.2f, () => faded = true);
        Until(() => faded);
        Assert.True(faded && !dialog.Visible);
    }

    [Fact]
    public void InterpolatorsFollowDelayAndExponentThenStopOnTheirEndValue()
    {
        Start(Utils, Pages);
        GuiText target = El<GuiText>("Target");
        // t0 is read before _Run, so the elapsed engine time includes the 0.2 s delay.
        float t0 = SystemTime.Time;
        El<InterpolatorFloat>("Move")._Run = true;
        // Right after start, still inside the delay, the value is already the start value 100.
        Assert.Equal(100, target.PosX);
        GuiButton other = El<GuiButton>("Template");
        GameUtils.Get.InterpI(other, "UserInt", 0, 10, 0.1f, 0.3f);
        GameUtils.Get.InterpV2F(other, "Position", Vector2F.Zero, new Vector2F(5, 6), 0, 0.3f);
        GameUtils.Get.InterpRGB(other, "Color", RGBColor.White, new RGBColor(10, 20, 30), 0, 0.3f);
        ProgramHarness.Seconds(0.45f);
        // Value from the time the engine counted: none during the delay, then (left/time)^exp of the way back from the end.
        float elapsed = SystemTime.Time - t0, left = 0.6f - (elapsed - 0.2f);
        // At elapsed 0.45 s, for example: left = 0.6 - 0.25 = 0.35, so expected = 300 - 200 *
        // (0.35 / 0.6)^2 = 300 - 68.06 = 231.94.
        float expected = elapsed < 0.2f ? 100 : left <= 0 ? 300 : 300 - 200 * (float)Math.Pow(left / 0.6f, 2);
        Assert.InRange(target.PosX, expected - 0.05f, expected + 0.05f);
        // Moved is the first recorded event and marks the end of Move. By then the value must be
        // exactly 300, and the helper interpolations on Template must have reached their end
        // values too.
        Until(() => Recorder.Events.Count > 0);
        Assert.Equal(300, target.PosX);
        Assert.Equal(new[] { "Moved" }, Recorder.Events);
        Assert.Equal(10, other.UserInt);
        Assert.Equal(new Vector2F(5, 6), other.Position);
        Assert.Equal(new RGBColor(10, 20, 30), other.Color);
    }

    [Theory]
    [InlineData(PageSwitcherPosAnimationType.RIGHT_TO_LEFT, -960, 0)]
    [InlineData(PageSwitcherPosAnimationType.LEFT_TO_RIGHT, 960, 0)]
    [InlineData(PageSwitcherPosAnimationType.DOWN_TO_UP, 0, -540)]
    [InlineData(PageSwitcherPosAnimationType.UP_TO_DOWN, 0, 540)]
    public void PageSwitcherPosSlidesBothPagesTheSameWay(PageSwitcherPosAnimationType way, float x, float y)
    {
        Start(Utils, Pages);
        Page a = El<Page>("PgA"), b = El<Page>("PgB");
        PageSwitcherPos slide = El<PageSwitcherPos>("Slide");
        slide.AnimationType = way;
        slide.Switch("PgA", "PgB");
        // At the start the outgoing page is in place and the incoming one is offset opposite to
        // the slide. RIGHT_TO_LEFT, for example, puts PgB at +960, and PgA leaves toward -960.
        Assert.Equal(new[] { 0, 0, -x, -y }, new[] { a.RenderOffX, a.RenderOffY, b.RenderOffX, b.RenderOffY });
        Until(() => !a.Visible);
        // When the slide is done, the old page rests at the far offset and the new one at zero.
        Assert.Equal(new[] { x, y, 0, 0 }, new[] { a.RenderOffX, a.RenderOffY, b.RenderOffX, b.RenderOffY });
        Assert.False(a.Visible);
        Assert.True(b.Visible);
    }

    [Fact]
    public void FadeInLocksInputUntilThePageIsShown()
    {
        Start(Utils, Pages);
        Page b = El<Page>("PgB");
        b.FadeIn(1f);
        Seconds(0.6f);
        Click(El<GuiButton>("Go"));
        // Input stays locked past half the fade, and for 1.1 times the fade in engine time.
        Assert.Empty(Recorder.Events);
        Until(() => b.Alpha == 1);
        // Alpha reaches 1 about 1 s into the fade. 0.15 s more passes the lock of 1.1 x 1 s = 1.1
        // s, so this second click must go through.
        Seconds(0.15f);
        Click(El<GuiButton>("Go"));
        Assert.Equal(new[] { "Go" }, Recorder.Events);
    }

    [Fact]
    public void TimersFireOnceEachInOrderAndIdleOnesAreReused()
    {
        Start(Utils, Pages);
        // The events are scheduled in reverse order of their delays, 0.5 s then 0.1 s, yet First
        // must fire before Second.
        GameUtils.Get.ScheduleEvent("Second", 0.5f);
        GameUtils.Get.ScheduleEvent("First", 0.1f);
        // _InstantRun raises TimerDone at once, before any frame runs, whereas _Run in the first
        // test waited for the timeout.
        El<TimeOutAction>("Timer")._InstantRun = true;
        Assert.Equal(new[] { "TimerDone" }, Recorder.Events);
        Until(() => Recorder.Events.Count == 3);
        // Third is scheduled after both timers have fired and sit idle. One of them must be
        // reused, so exactly two gameUtilsTimer elements remain.
        GameUtils.Get.ScheduleEvent("Third", 0.05f);
        Until(() => Recorder.Events.Count == 4);
        Assert.Equal(new[] { "TimerDone", "First", "Second", "Third" }, Recorder.Events);
        Assert.Equal(2, GameUtils.Get.Elements.Count(e => e.Name.StartsWith("gameUtilsTimer")));
    }

    [Fact]
    public void DialogNoAnswersTheBackButtonAndSlidesBack()
    {
        Start(Utils, Pages);
        Page a = El<Page>("PgA");
        int no = 0;
        // The no callback both counts the answer and hides the dialog, which brings a back into
        // view.
        Action<GuiButton> answerNo = btn => { no++; GameUtils.Get.HideYesNoDialog(a); };
        GameUtils.Get.ShowYesNoDialog(a, "Sure?", null, answerNo);
        Until(() => !a.Visible);
        // Back is pressed and released with frames after each step, and the test expects this to
        // answer No.
        Key(Keys.Back, true);
        Key(Keys.Back, false);
        Until(() => !El<Page>("YesNoDialogPage").Visible);
        Assert.Equal(1, no);
        Assert.True(a.Visible && a.RenderOffX == 0);
        Assert.False(El<Page>("YesNoDialogPage").Visible);
        // Showing the dialog a second time must reuse the same page rather than add a second one.
        GameUtils.Get.ShowYesNoDialog(a, "Again?", null, answerNo);
        Assert.Single(GameUtils.Get.Elements, e => e.Name == "YesNoDialogPage");
    }

    [Fact]
    public void AnimEasesSymmetricallyAfterItsDelay()
    {
        Start(Utils, Pages);
        var anim = new FloatAnim();
        // The run below waits 0.2 s before moving, so the easing starts at now plus 0.2.
        float start = SystemTime.Time + 0.2f;
        anim.SetupAndRun(0, 10, 0.5f, 0.2f, 2, true);
        Assert.Equal(0, anim.Get());
        ProgramHarness.Seconds(0.45f);
        float t = Math.Min(1, Math.Max(0, (SystemTime.Time - start) / 0.5f));
        // Ease in over the first half, ease out over the second: t = 0.25 gives 10 * 0.5 * 0.5^2 =
        // 1.25, and t = 0.75 gives 10 * (1 - 0.5 * 0.25) = 8.75. After 0.45 s, 0.25 s of the 0.5 s
        // has passed, so t is near 0.5 and the value near 5.
        float expected = 10 * (t <= 0.5f ? 0.5f * (float)Math.Pow(2 * t, 2) : 1 - 0.5f * (float)Math.Pow(2 * (1 - t), 2));
        Assert.InRange(anim.Get(), expected - 0.01f, expected + 0.01f);
        Until(() => anim.Get() == 10);
        Assert.Equal(10, anim.Get());
        Assert.False(anim.Animating);
    }

    // ---- sound ----

    static string NextSong(float delay = 0)
    {
        // Frames back to back, as the program runs them, until the player reports a new song.
        MusicPlayer.Get.SetCurrentDelay(delay);
        var clock = Stopwatch.StartNew();
        // The 3 s limit is wall time, and null means no song started within it.
        while (clock.ElapsedMilliseconds < 3000)
        {
            ProgramHarness.Frames();
            // Reading the started flag also clears it, so each call waits for a song started after
            // the previous one.
            if (MusicPlayer.Get.CheckSongStartedAndClearFlag()) return MusicPlayer.Get.GetCurrentSongName();
        }
        return null;
    }

    static void StartSound()
    {
        // beep.wav, a.ogg and b.ogg are written empty. gone.wav and gone.ogg are never written,
        // and the failure checks rely on that.
        Start("BaseProcess Ui 11", new[] { "SoundPlayer Player 20" },
            "Resources.state", State("SoundResource Beep 5 | File=beep.wav", "SoundResource Gone 6 | File=gone.wav"),
            "beep.wav", "", "a.ogg", "", "b.ogg", "");
        // MusicPlayer is one shared instance, so its songs are reset here and again in each test's
        // finally block.
        MusicPlayer.Get.Reset();
    }

    [Fact]
    public void SoundsPlayAndSongsFollowOneAnother()
    {
        StartSound();
        try
        {
            var beep = Core.Get.GetResource<SoundResource>("Beep");
            Assert.True(beep.Ok);
            Assert.False(Core.Get.GetResource<SoundResource>("Gone").Ok);
            // A volume outside 0 to 1 is ignored.
            SoundSystem.Get.SetVolume(0.5f);
            SoundSystem.Get.SetVolume(2f);
            // Field reads the private volume by reflection to show that 0.5 survives the rejected
            // 2.
            Assert.Equal(0.5f, (float)Field(SoundSystem.Get, "mVolume"));
            // Assigning a sound reference to the player plays it at once, which stamps the sound's
            // last play time with the current engine time.
            El<SoundPlayer>("Player").SoundId = new Ref(beep);
            Assert.Equal(SystemTime.Time, (float)Field(beep.Sound, "mLastTimePlayed"));

            MusicPlayer.Get.AddSong("a.ogg", "A");
            MusicPlayer.Get.AddSong("b.ogg", "B");
            // The two songs started in turn must be different ones, in either order.
            string first = NextSong(), second = NextSong();
            Assert.Contains(first, new[] { "A", "B" });
            Assert.Contains(second, new[] { "A", "B" });
            Assert.NotEqual(first, second);
            MusicPlayer.Get.Reset();
            Assert.Equal("", MusicPlayer.Get.GetCurrentSongName());
        }
        finally { MusicPlayer.Get.Reset(); }
    }

    [Fact]
    public void MusicWaitsTheSetDelayAndASongThatFailsToLoadNeverStarts()
    {
        StartSound();
        try
        {
            MusicPlayer.Get.AddSong("a.ogg", "A");
            float t0 = SystemTime.Time;
            // With a 0.3 s delay the song starts no earlier than 0.3 s of engine time. The 0.299
            // bound allows for float rounding.
            Assert.Equal("A", NextSong(0.3f));
            Assert.True(SystemTime.Time - t0 >= 0.299f);
            MusicPlayer.Get.Reset();
            MusicPlayer.Get.AddSong("gone.ogg", "Gone");
            MusicPlayer.Get.SetCurrentDelay(0);
            ProgramHarness.Seconds(0.3f);
            // A song that fails to load still becomes current by name, but its start flag is never
            // raised.
            Assert.Equal("Gone", MusicPlayer.Get.GetCurrentSongName());
            Assert.False(MusicPlayer.Get.CheckSongStartedAndClearFlag());
        }
        finally { MusicPlayer.Get.Reset(); }
    }

    // ---- RT 3D scene ----

    static int Handle(object el, string field = "mHandle") { return (int)Field(el, field); }

    [Fact]
    public void RTSceneAddsUpdatesAndRemovesItsObjects()
    {
        Start("RTScene Scene 12", new[] { "RTBox Block 20 | Position=100, 100 | Size=50, 50 | SpecFaces=FB | SpecK=0.5",
            "RTLight Lamp 21 | PosZ=-50", "RTLightBox Glow 22 | Intensity=0.8", "RTAmbientLight Sky 23 | Intensity=0.2" });
        RTScene scene = Core.Get.GetProcess<RTScene>();
        RTBox block = El<RTBox>("Block");
        RTLight lamp = El<RTLight>("Lamp");
        RTLightBox glow = El<RTLightBox>("Glow");
        // Taken before the removals so every element can be checked afterwards.
        BaseElement[] all = scene.Elements;
        // A handle above 0 marks a created object, and -1 marks a removed one, as the end of the
        // test checks. The light box holds a second handle for its box.
        Assert.True(scene.SceneHandle > 0);
        Assert.All(new object[] { block, lamp, glow }, e => Assert.True(Handle(e) > 0));
        Assert.True(Handle(glow, "mBoxHandle") > 0);

        // A changed property is sent on the next frame.
        lamp.Intensity = 0.9f;
        block.PosZ = 30;
        // The property writes set mDirty, and the next frame must clear it once the change is
        // sent.
        Assert.All(new object[] { block, lamp }, e => Assert.True((bool)Field(e, "mDirty")));
        ProgramHarness.Frames();
        Assert.All(new object[] { block, lamp }, e => Assert.False((bool)Field(e, "mDirty")));
        // An unmoved camera stays where it starts; an animated one stays where its animation ends.
        ProgramHarness.Seconds(0.5f);
        // Half a second of frames must leave an unanimated camera at DEFAULT_POS.
        Assert.Equal(RTCamera.DEFAULT_POS, scene.Camera.Pos);
        var to = new Vector3F(10, 20, -300);
        // After the animation the camera must hold exactly the target, with no drift over the next
        // 0.5 s.
        scene.Camera.AnimPos(to, 0.3f, 0, 1);
        Assert.True(scene.Camera.Animating);
        Until(() => !scene.Camera.Animating);
        ProgramHarness.Seconds(0.5f);
        Assert.Equal(to, scene.Camera.Pos);

        // Each removal must set the element's handles to -1.
        foreach (BaseElement e in all) scene.RemoveElement(e);
        Assert.All(all, e => Assert.Equal(-1, Handle(e)));
        Assert.Equal(-1, Handle(glow, "mBoxHandle"));
    }

    // ---- collision and snapping ----

    [Fact]
    public void ACrateFallsOntoTheFloorAgainstTheWallAndTheWallIsDragged()
    {
        // Floor spans y 400 to 440 across 960. Wall spans x 600 to 640 from y 0 to 400. The 40 by
        // 40 crate starts at 500,300, its right edge 60 short of the wall.
        Start("RTScene Scene 12", new[] { "RTBox Floor 20 | Position=0, 400 | Size=960, 40", "RTBox Wall 21 | Position=600, 0 | Size=40, 400",
            "RTDynamicBox Crate 22 | Position=500, 300 | Size=40, 40" });
        RTDynamicBox crate = El<RTDynamicBox>("Crate");
        RTBox wall = El<RTBox>("Wall");
        // The crate is pushed right toward the wall. It must stop at the wall's left face and fall
        // onto the floor, its lower-right corner at 600,400.
        crate.AddSpeed(new Vector2F(400, 0));
        Until(() => crate.Bound.maxY > 399);
        ProgramHarness.Seconds(0.2f);
        Near(600, 400, crate.Bound.DownRight);
        Assert.Same(El<RTBox>("Floor"), Core.Get.GetProcess<RTScene>().CollisionWorld.GetFloor(crate));

        var snapper = new BoundSnapper();
        // Runs after each drag step. A press grabs whichever of crate and wall lies under the
        // cursor, every step moves the grabbed object, and the release lets it go.
        Action snap = () =>
        {
            if (Input.Get.WasPress) snapper.DefaultTrySnap(new ISnappable[] { crate, wall }, Core.Get.CanvasCursorPos);
            snapper.DefaultSnapLoop(Core.Get.CanvasCursorPos, Input.Get.WasRelease);
        };
        // The press at 620,200 lands inside the wall and misses the crate, which spans x 560 to
        // 600. Moving by 100,-50 carries the wall from 600,0 to about 700,-50.
        Drag(620, 200, 720, 150, snap);
        Assert.False(snapper.HasObject);
        Near(700, -50, wall.Position, 1);
    }

    [Theory]
    [InlineData(4, 2, 11, 0, 21, 10, CollisionWorld.HitType.HORIZONTAL_HIT, 1, 0.5f)]
    [InlineData(-4, 0, -20, 0, 0, 10, CollisionWorld.HitType.HORIZONTAL_HIT, 0, 0)]
    [InlineData(1, 10, -50, 15, 50, 25, CollisionWorld.HitType.VERTICAL_HIT, 0.5f, 5)]
    [InlineData(0, -5, 0, -30, 10, -2, CollisionWorld.HitType.VERTICAL_HIT, 0, -2)]
    [InlineData(4, 0, 11, 20, 21, 30, CollisionWorld.HitType.NO_HIT, 4, 0)]
    public void ACastStopsAtTheContactPointOfTheFaceItHits(float cx, float cy, float x1, float y1, float x2, float y2, CollisionWorld.HitType hit, float ex, float ey)
    {
        var cast = new Vector2F(cx, cy);
        // The cast is passed by ref and cut to the contact point. In the first row the right face
        // at x 10 is 1 short of the target at 11, so 4,2 shrinks by a quarter to 1,0.5. In the
        // last row there is no overlap in y, so the cast stays whole.
        Assert.Equal(hit, CollisionWorld.BoxVsBoxHitCheck(new Bound(0, 0, 10, 10), ref cast, new Bound(x1, y1, x2, y2)));
        Near(ex, ey, cast);
    }

    [Fact]
    public void ACastSlidesAlongTheBlockedAxisAndRestsOnTheFloor()
    {
        var world = new CollisionWorld();
        // mover spans 0 to 10 on both axes. wall spans x 12 to 22 and y -5 to 5. floor's top is at
        // y 30.
        Box mover = new Box(0, 0), wall = new Box(12, -5), floor = new Box(2, 30);
        foreach (Box b in new[] { mover, wall, floor }) world.AddObject(b);
        var speed = new Vector2F(100, 100);
        // Over 0.1 s the 100,100 speed asks for a move of 10,10. x stops after 2 at the wall, y
        // keeps its full 10, and the blocked x speed drops to 0.
        world.CastBox(mover, ref speed, 0.1f);
        Near(2, 10, mover.Position);
        Near(0, 100, speed);
        Assert.Null(world.GetFloor(mover));
        // Now below the wall, the mover falls only 10 of the 50 asked, landing with its bottom on
        // the floor's top at 30. Landing zeroes the y speed, and GetFloor then returns the floor.
        world.CastBox(mover, ref speed, 0.5f);
        Near(2, 20, mover.Position);
        Near(0, 0, speed);
        Assert.Same(floor, world.GetFloor(mover));
        // Removing the floor from the world also drops it as the mover's floor.
        world.RemoveObject(floor);
        Assert.Null(world.GetFloor(mover));
    }

    [Fact]
    public void ASnapKeepsTheGrabOffsetAndTakesTheFirstObjectHit()
    {
        // low spans 0 to 10 and top spans 5 to 15, so the point 7,8 lies in both.
        Box low = new Box(0, 0), top = new Box(5, 5);
        var snapper = new BoundSnapper();
        // 30,30 lies in neither box, so nothing is grabbed.
        Assert.False(snapper.DefaultTrySnap(new ISnappable[] { top, low }, new Vector2F(30, 30)));
        // When both boxes are hit, top, the first in the array, is grabbed.
        Assert.True(snapper.DefaultTrySnap(new ISnappable[] { top, low }, new Vector2F(7, 8)));
        Assert.Same(top, snapper.SnappedObject);
        // The grab offset is 7-5, 8-5 = 2,3, and the box keeps it: the cursor at 17,18 puts the
        // box at 15,15.
        snapper.DefaultSnapLoop(new Vector2F(17, 18), false);
        Near(15, 15, top.Position);
        // Snap grabs low directly with offset 1,1. The cursor at 4,1 then puts it at 3,0, and the
        // release flag lets it go.
        snapper.Snap(low, new Vector2F(1, 1));
        snapper.DefaultSnapLoop(new Vector2F(4, 1), true);
        Near(3, 0, low.Position);
        // top stays where it was, since only the snapped object moves.
        Near(15, 15, top.Position);
        Assert.False(snapper.HasObject);
    }

    // ---- other elements ----

    static readonly string[] UiFiles = { "Resources.state", State("FontResource Font 5 | File=font.sf", "JsonResource Markup 6 | File=markup.json",
        "TextureResource Old 7", "TextureResource New 8"), "font.sf", "",
        "markup.json", "[{\"text\":\"Hello\",\"size\":20},{\"image\":\"none.png\"},{\"link\":\"https://example.org/a\"}]" };

    [Fact]
    public void DragValueMovesAndMarkupLinksOpen()
    {
        // The drag value's page is drawn 50 lower; the sheet draws no bound.
        Start("BaseProcess Ui 11", new[] { "Page Pg 19 | Visible=true | RenderOffY=50", "GuiInfoSheet Sheet 24 | Size=50, 50 | RenderBound=false",
            "GuiDragValue Drag 20 | PageId=19 | Position=100, 100 | Size=20, 200 | EventValueChanged=Dragged | EventDragStop=Dropped",
            "GuiMarkup Info 21 | Position=300, 50 | Size=400, 400 | FontId=5 | JsonId=6",
            "GuiGradientRect Shade 22 | Size=50, 50 | GradientMode=DIAGONAL_1 | Alpha=0", "GuiRotatedFilledRect Spin 23 | Position=600, 400 | Size=40, 20 | Angle=90 | Pivot=CENTER" }, UiFiles);
        // A gradient from clear to opaque is still drawn.
        Assert.True((bool)typeof(BaseElement).GetProperty("Renderable", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(El<GuiGradientRect>("Shade")));
        // A quarter turn about its centre stands the 40x20 rect 20 wide and 40 tall.
        GuiRotatedFilledRect spin = El<GuiRotatedFilledRect>("Spin");
        // RotateRect is private, so it is invoked by reflection with four inputs: upper-left
        // point, size, angle and pivot. Slots 4 to 7 receive the corners it writes back, as
        // reflection does for ref and out parameters.
        object[] corners = { spin.VisualBound.UpLeft, spin.Size, spin.Angle, spin.Pivot, null, null, null, null };
        typeof(Canvas).GetMethod("RotateRect", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Canvas.Get, corners);
        Vector2F ul = (Vector2F)corners[4], dr = (Vector2F)corners[7];
        Near(600, 400, (ul + dr) * 0.5f);
        Near(20, 40, new Vector2F(Math.Abs(ul.x - dr.x), Math.Abs(ul.y - dr.y)));
        // With RenderBound false, no helper rect named Sheet_bound may exist.
        Assert.Null(El<GuiRect>("Sheet_bound"));
        // The expected 0.74 to 0.76 equals 1 - (200 - 150) / 200, with the 200-tall control drawn
        // 50 lower, at y 150 to 350.
        Drag(110, 250, 110, 200);
        Assert.InRange(El<GuiDragValue>("Drag").CurValue, 0.74f, 0.76f);
        Assert.Contains("Dragged", Recorder.Events);
        // Dropped must come last, after any Dragged events.
        Assert.Equal("Dropped", Recorder.Events.Last());

        // Markup entries become elements named after the markup element and the entry's index.
        // Text 0 becomes InfoText0, image 1 with a missing file gets no InfoImg1, and link 2
        // becomes the button InfoLink2.
        Assert.Equal("Hello", El<GuiText>("InfoText0").Text);
        Assert.Null(El<GuiFilledRect>("InfoImg1"));
        GuiButton link = El<GuiButton>("InfoLink2");
        Near(210, 20, link.Size);
        Click(link);
        // Opening a link is recorded in the harness's opened log, so the test waits until
        // something is written there.
        Until(() => File.ReadAllText(ProgramHarness.OpenedLog).Length > 0);
        Assert.Equal("https://example.org/a\n", File.ReadAllText(ProgramHarness.OpenedLog));
    }

    [Fact]
    public void AScrollAreaScrollsItsElementsOnlyWithinTheirExtent()
    {
        // List spans y 100 to 200, and the three texts start at 110, 160 and 210 inside it.
        Start("BaseProcess Ui 11", new[] { "GuiScrollArea List 30 | Position=600, 100 | Size=200, 100",
            "GuiText L1 31 | Position=610, 110 | ScrollAreaId=30", "GuiText L2 32 | Position=610, 160 | ScrollAreaId=30",
            "GuiText L3 33 | Position=610, 210 | ScrollAreaId=30" });
        GuiScrollArea list = El<GuiScrollArea>("List");
        Key(Keys.Down, true);
        // Until stops once the offset is at or below -66. The 0.3 s after the key is released then
        // checks that the offset stays held at -66 and does not go past it.
        Until(() => list.ScrollOffsetY <= -66);
        Key(Keys.Down, false);
        ProgramHarness.Seconds(0.3f);
        Assert.InRange(list.ScrollOffsetY, -66.01f, -65.99f);
        Key(Keys.Up, true);
        // Up scrolls the other way and must be held at +10.
        Until(() => list.ScrollOffsetY >= 10);
        Key(Keys.Up, false);
        ProgramHarness.Seconds(0.3f);
        Assert.InRange(list.ScrollOffsetY, 9.99f, 10.01f);
        // From an offset of 10, a 30 upward drag would give -20. The offset must end at or below
        // -19 and not past -66.
        Drag(700, 150, 700, 120);
        ProgramHarness.Seconds(0.5f);
        Assert.InRange(list.ScrollOffsetY, -66.01f, -19);
    }

    [Fact]
    public void AnInputBlockKeepsClicksFromTheElementsBehindIt()
    {
        // Shield covers x 90 to 290 and y 390 to 490 with priority 1, over Under at 100,400. Free
        // at 400,400 lies outside it.
        Start("BaseProcess Ui 11", new[] { "GuiInputBlock Shield 41 | Position=90, 390 | Size=200, 100 | Priority=1",
            "GuiButton Under 40 | Position=100, 400 | EventClick=Under", "GuiButton Free 42 | Position=400, 400 | EventClick=Free" });
        Click(El<GuiButton>("Under"));
        Click(El<GuiButton>("Free"));
        Assert.Equal(new[] { "Free" }, Recorder.Events);
    }

    [Fact]
    public void ATileSwitchFadesToItsNewLookAndCleansUp()
    {
        // Tile starts with texture 7 and alpha 0.8. The switch targets texture 8, blue, with
        // DestAlpha -1.
        Start("BaseProcess Ui 11", new[] { "GuiFilledRect Tile 50 | TextureId=7 | Alpha=0.8",
            "TileSwitcher Swap 51 | TileId=50 | DestTextureId=8 | DestAlpha=-1 | DestColor=0, 0, 255 | SwitchTime=0.3" }, UiFiles);
        GuiFilledRect tile = El<GuiFilledRect>("Tile");
        El<TileSwitcher>("Swap")._Run = true;
        // The switch adds a temporary back tile holding the old texture and alpha, while the tile
        // itself takes the new texture at alpha 0.
        GuiFilledRect back = El<GuiFilledRect>("tileSwitcherTmpTileBack");
        Assert.Equal(new[] { 8, 7 }, new[] { tile.TextureId.id, back.TextureId.id });
        Assert.Equal(new[] { 0, 0.8f }, new[] { tile.Alpha, back.Alpha });
        // Two elements left means the temporary tile was removed. The tile is then back at 0.8,
        // its alpha before the switch, which is what the test expects from DestAlpha -1.
        Until(() => tile.Process.Elements.Length == 2);
        Assert.Equal(0.8f, tile.Alpha);
        Assert.Equal(new RGBColor(0, 0, 255), tile.Color);
    }

    // ---- profiler ----

    [Fact]
    public void TheProfilerSamplesTimingsStringsAndFrameRate()
    {
        Start("RTScene Scene 12", new string[0], "MontserratAlternates-16.sf", "");
        // Active is set on an instance, while Start, Stop and StopAndSample are static. The
        // samples are later read from this instance's fields.
        var profiler = new Profiler { Active = true };
        Profiler.Start("Work");
        System.Threading.Thread.Sleep(20);
        // After a 20 ms sleep, Stop must return between 20000 and 5000000.
        Assert.InRange(Profiler.Stop("Work"), 20000, 5000000);
        Profiler.StopAndSample("Work");
        // Stopping a name that was never started returns 0.
        Assert.Equal(0, Profiler.Stop("Never"));
        ProgramHarness.Seconds(0.3f);
        // The private dictionaries are read by reflection after 0.3 s of frames, by which time
        // Work has been sampled and the RT string filled.
        var samples = (Dictionary<string, LongValSampler>)Field(profiler, "sProfilerSamples");
        Assert.True(samples["Work"].GetAvgVal() >= 20000);
        Assert.StartsWith("RTPerf: ", ((Dictionary<string, string>)Field(profiler, "sProfilerCustomStrings"))["RT"]);
        Assert.True(((FPSCounter)Field(profiler, "mFPSCounter")).GetFPS() > 1);
        Assert.False(ProgramHarness.LoggedError);
    }

    // ---- pictures ----

    [Fact]
    public void APictureIsSavedIntoPicturesAndFoundThere()
    {
        string pictures = ProgramHarness.WorkDir();
        // XDG_PICTURES_DIR points the pictures folder at a fresh work folder. The finally block
        // clears it so later tests see no override.
        Environment.SetEnvironmentVariable("XDG_PICTURES_DIR", pictures);
        try
        {
            Start("BaseProcess Ui 11", new string[0], "shot.png", "picture bytes");
            Assert.False(MediaLibraryServices.Get.PictureExistsInMediaLibrary("shot.png"));
            MediaLibraryServices.Get.SavePictureToMediaLibrary("shot.png", "shot.png");
            Assert.True(MediaLibraryServices.Get.PictureExistsInMediaLibrary("shot.png"));
            // The saved picture lands in a UniverseQuiz subfolder under that pictures folder.
            Assert.Equal("picture bytes", File.ReadAllText(Path.Combine(pictures, "UniverseQuiz", "shot.png")));
        }
        finally { Environment.SetEnvironmentVariable("XDG_PICTURES_DIR", null); }
    }
}
