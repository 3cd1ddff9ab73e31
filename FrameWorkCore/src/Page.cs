/*
 * A page whose Visible flag, Alpha and render offset gate the elements tied to it. FadeIn and
 * FadeOut lock input for 1.1 times the fade time and interpolate Alpha. Fading out passes
 * AfterFadeOut by name to the interpolation; AfterFadeOut runs an optional action, clears it and
 * hides the page.
 */
using System;

public class Page : BaseElement
{
    // state
    internal bool Disabled { get; set; }
    public bool Visible { get; set; }

    // fading
    public float _FadeIn { get { return 0; } set { FadeIn(value); } }
    /// <summary>
    /// Write-only triggers: assigning starts a fade of that many seconds, and reading gives 0.
    /// </summary>
    public float _FadeOut { get { return 0; } set { FadeOut(value); } }
    public float Alpha
    {
        get { return mAlpha; }
        set { mAlpha = value < 0 ? 0 : value > 1 ? 1 : value; }
    }

    // alters all pages objects drawing and behaviour based on offset
    public float RenderOffX { get; set; }
    public float RenderOffY { get; set; }
    internal Vector2F RenderOffset { get { return new Vector2F(RenderOffX, RenderOffY); } }


    private float mAlpha = 1;

    // fading
    public void FadeIn(float time)
    {
        Alpha = 0;
        Visible = true;
        // FadeIn(2) locks input for 2.2 s.
        Input.Get.LockInputFor(time * 1.1f);

        GameUtils.Get.InterpF(this, "Alpha", 0, 1, 0, time);
    }

    public void FadeOut(float time)
    {
        mRunAfterFade = null;

        Input.Get.LockInputFor(time * 1.1f);
        GameUtils.Get.InterpF(this, "Alpha", Alpha, 0, 0, time, 1, "AfterFadeOut");
    }

    public void FadeOut(float time, Action runAfterFadeOut)
    {
        FadeOut(time);
        // Set after the call because FadeOut(time) clears any pending action.
        mRunAfterFade = runAfterFadeOut;
    }

    public void AfterFadeOut()
    {
        if (mRunAfterFade != null) { mRunAfterFade(); }
        mRunAfterFade = null;
        Visible = false;
    }

    private Action mRunAfterFade = null;
}
