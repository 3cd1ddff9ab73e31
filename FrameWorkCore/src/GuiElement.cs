/// <summary>
/// Base for canvas GUI elements: it carries visibility, alpha and colour, and derives the drawn
/// position and alpha from the owning page and an optional scroll area. FinalPosition adds the
/// page's render offset and the scroll area's vertical offset to the bound's UpLeft corner.
/// GetFinalAlpha multiplies in the page alpha and the scroll area's per-element factor. Subclasses
/// draw with these values, and an element that its scroll area reports as outside does not loop.
/// </summary>
public class GuiElement : PageElement
{
    public Ref ScrollAreaId
    {
        get { return new Ref(mScrollArea); }
        // Both the old and the new scroll area get _Refresh set, so each one sees the element
        // leave or join.
        set
        {
            if (mScrollArea != null)
            {
                mScrollArea._Refresh = true;
            }
            ElementRef<GuiScrollArea>(ref mScrollArea, value);
            if (mScrollArea != null)
            {
                mScrollArea._Refresh = true;
            }
        }
    }

    public bool Visible { get; set; } = true;

    public float Alpha
    {
        get { return mAlpha; }
        set { mAlpha = value < 0.0f ? 0.0f : value > 1.0f ? 1.0f : value; }
    }

    public RGBColor Color { get; set; } = RGBColor.Black;

    protected override bool CanRender { get { return true; } }
    protected override bool Loopable { get { return base.Loopable && Visible && (mScrollArea == null || mScrollArea.IsElementInside(this)); } }
    protected override bool Renderable { get { return base.Renderable && Visible && FinalAlpha > 0.0f; } }
    protected override bool HideSizeAndPivot { get { return false; } }
    protected override bool HidePriority { get { return false; } }

    public Bound VisualBound { get { return Bound.FromPositionAndSize(FinalPosition, Size); } }
    public float FinalAlpha { get { return GetFinalAlpha(mAlpha); } }

    protected GuiElement() { }

    protected Vector2F FinalPosition
    {
        get
        {
            Vector2F position = Bound.UpLeft;
            if (mPage != null)
            {
                position += mPage.RenderOffset;
            }
            if (mScrollArea != null)
            {
                position.y += mScrollArea.ScrollOffsetY;
            }
            return position;
        }
    }

    /// <summary>
    /// Element alpha 0.5, page alpha 0.8 and a scroll factor of 1 give 0.4. With no page and no
    /// scroll area, the element value is returned unchanged.
    /// </summary>
    protected float GetFinalAlpha(float elementAlpha)
    {
        float alpha = elementAlpha;
        if (mPage != null)
        {
            alpha *= mPage.Alpha;
        }
        if (mScrollArea != null)
        {
            alpha *= mScrollArea.AlphaMultiplierForElement(this);
        }
        return alpha;
    }

    /// <summary>
    /// Calls DoRender with no check of Visible or FinalAlpha.
    /// </summary>
    public override void EditorRender()
    {
        DoRender();
    }

    protected GuiScrollArea mScrollArea;
    protected float mAlpha = 1.0f;
}
