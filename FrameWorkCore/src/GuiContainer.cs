/// <summary>
/// Container with a background.
/// </summary>
public class GuiContainer : PageElement
{
    /// <summary>
    /// Set through ArrowTexture and passed on by subclasses, for example to GuiMarkup's scroll
    /// area.
    /// </summary>
    private TextureResource mArrowTexture;

    /// <summary>
    /// Left null here; subclasses such as GuiMarkup create and assign it.
    /// </summary>
    protected GuiScrollArea mScrollArea;
    protected FontResource mFont;


    public Ref FontId
    {
        get { return new Ref(mFont); }
        set { ResourceRef(ref mFont, value); }
    }


    public Ref ArrowTexture
    {
        get { return new Ref(mArrowTexture); }
        set { ResourceRef(ref mArrowTexture, value); }
    }


    protected override bool HideSizeAndPivot
    {
        get{ return false; }
    }


    protected override bool HidePriority
    {
        get{ return false; }
    }


    /// <summary>
    /// Clamped only when RunTimeInit runs: 1.5 becomes 1, and -0.2 becomes 0.
    /// </summary>
    public float BkgAlpha { get; set; } = 1.0f;
    public RGBColor BkgColor { get; set; } = RGBColor.Black;


    /// <summary>
    /// Protected, so only subclasses can be created.
    /// </summary>
    protected GuiContainer() {}


    /// <summary>
    /// Adds a backdrop and an input block that both cover the container's bound, one priority below
    /// the container, so its own content draws above them.
    /// </summary>
    protected internal override void RunTimeInit() // From BaseElement.
    {
        GuiFilledRect bkg = new GuiFilledRect { Name = Name + "Bkg",
                                                Position = Bound.UpLeft,
                                                Size = Size,
                                                Priority = Priority - 1,
                                                PageId = PageId,
                                                Color = BkgColor,
                                                Alpha = (BkgAlpha < 0) ? 0 : (BkgAlpha > 1) ? 1 : BkgAlpha };

        GuiInputBlock input = new GuiInputBlock { Name     = Name + "InputBlock",
                                                  Position = Bound.UpLeft,
                                                  Size     = Size,
                                                  Priority = Priority - 1,
                                                  PageId   = PageId };

        Process.AddElement(bkg);
        Process.AddElement(input);
    }
}
