/// <summary>
/// Draws a two-colour gradient from Color at Alpha to Color2 at Alpha2, with both alphas scaled by
/// the page and scroll chain.
/// </summary>
public class GuiGradientRect : GuiElement
{
    public GradientMode GradientMode { get; set; }

    public RGBColor Color2 { get; set; } = RGBColor.White;

    public float Alpha2
    {
        get { return mAlpha2; }
        set { mAlpha2 = value < 0.0f ? 0.0f : value > 1.0f ? 1.0f : value; }
    }

    /// <summary>
    /// Renders while either end is visible, so a gradient fading from alpha 0 to 1 still draws. It
    /// does not consult base.Renderable.
    /// </summary>
    protected override bool Renderable { get { return (mPage == null || mPage.Visible && mPage.Alpha > 0) && Visible && (FinalAlpha > 0.0f || GetFinalAlpha(mAlpha2) > 0.0f); } }

    protected override void DoRender()
    {
        Canvas.Get.DrawGradientRect(FinalPosition, Size, Color, FinalAlpha, Color2, GetFinalAlpha(mAlpha2), GradientMode);
    }

    private float mAlpha2 = 1.0f;
}
