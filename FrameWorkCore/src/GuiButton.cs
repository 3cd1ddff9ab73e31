/*
 * A rectangle you can click that fires its callback and its EventClick event. It can be triggered
 * by an assigned key, by the back button, or by a cursor click inside its final bounds, and it can
 * be set to need two clicks within half a second. DoLoop checks those three triggers in that
 * order. Each trigger that fires sets processed flags on Input, and the key and back-button paths
 * return at once. DoRender draws an optional background fill, texture, centred text and outline in
 * that order, using the position and alpha chain from GuiElement.
 */
using System;

public class GuiButton : GuiElement
{
    public bool Disabled { get; set; }
    public bool DoubleTap { get; set; }
    public InputKey AssignedKey { get; set; }
    public int BackButton { get; set; }
    public Vector2F TextOff { get; set; } = Vector2F.Zero;
    public RGBColor BkgColor { get; set; } = RGBColor.Black;
    public string EventClick { get; set; } = string.Empty;
    public bool RenderBound { get; set; } = true;

    /// <summary>
    /// Set internally. It is invoked before the EventClick event on every trigger path and skipped
    /// when null.
    /// </summary>
    internal Action<GuiButton> ClickCallback { private get; set; }

    /// <summary>
    /// A disabled button runs no DoLoop, so none of its triggers fire, but nothing here stops it
    /// from rendering.
    /// </summary>
    protected override bool CanLoop { get { return !Disabled; } }

    public float BkgAlpha
    {
        get { return mBkgAlpha; }
        set { mBkgAlpha = value < 0.0f ? 0.0f : value > 1.0f ? 1.0f : value; }
    }

    public Ref TextureId
    {
        get { return new Ref(mTexture); }
        set { ResourceRef<TextureResource>(ref mTexture, value); }
    }

    public Ref FontId
    {
        get { return new Ref(mFontResource); }
        set { ResourceRef<FontResource>(ref mFontResource, value); }
    }

    public string Text
    {
        get { return mText; }
        // Values starting with "lk" or "^lk" are stored as Loc.L returns them, and null is stored
        // as an empty string.
        set { mText = value == null ? string.Empty : (value.StartsWith("lk") || value.StartsWith("^lk")) ? Loc.L(value) : value; }
    }

    public float TextSize
    {
        get { return mTextSize; }
        // Clamped to 8..512, so a request for 4 stores 8.
        set { mTextSize = value < 8.0f ? 8.0f : value > 512.0f ? 512.0f : value; }
    }

    public GuiButton()
    {
        Size = new Vector2F(120.0f, 40.0f);
    }

    protected override void DoLoop()
    {
        if (AssignedKey != InputKey.UNKNOWN && Input.Get.WasKeyPress(AssignedKey))
        {
            ClickCallback?.Invoke(this);
            EventHandler.Get.Event(EventClick, this);

            Input.Get.MouseOrTouchProcessed = true;
            Input.Get.KeyboardProcessed = true;
            return;
        }

        // BackButton 0 ignores the back button, and BackButton 1 (checked below) ignores clicks
        // instead. Any other non-zero value allows both.
        if (Input.Get.WasBackButton && BackButton != 0)
        {
            ClickCallback?.Invoke(this);
            EventHandler.Get.Event(EventClick, this);

            Input.Get.MouseOrTouchProcessed = true;
            Input.Get.KeyboardProcessed = true;
            return;
        }

        if (Bound.FromPositionAndSize(FinalPosition, Size).ContainsPoint(Core.Get.CanvasCursorPos) && Input.Get.WasClick && BackButton != 1)
        {
            // Without DoubleTap every click fires. With it, the first click only records its time,
            // and a second click within 0.5 s fires and resets mClickTime to 0, so a third click
            // starts over. For example, with clicks at 10.0 and 10.3 the first stores 10.0 and the
            // second sees 10.0 >= 9.8 and fires.
            if (!DoubleTap || (mClickTime >= (SystemTime.Time - 0.5f)))
            {
                Logger.Get.ObjectVerbose("Gui button clicked", Id, Name);
                mClickTime = 0.0f;
                ClickCallback?.Invoke(this);
                EventHandler.Get.Event(EventClick, this);
                // Unlike the key and back-button paths, a click leaves KeyboardProcessed
                // untouched.
                Input.Get.MouseOrTouchProcessed = true;
            }
            else
            {
                mClickTime = SystemTime.Time;
            }
        }
    }

    protected override void DoRender()
    {
        if (mBkgAlpha > 0.0f)
        {
            Canvas.Get.DrawFilledRect(FinalPosition, Size, BkgColor, GetFinalAlpha(mBkgAlpha));
        }

        if (mTexture != null)
        {
            Canvas.Get.DrawTexturedRect(FinalPosition, Size, mTexture.Texture, FinalAlpha, false, false);
        }

        if (mFontResource != null)
        {
            // Centres the measured text in the button, then shifts it by TextOff. Size (120,40)
            // with text measuring (60,12) places the text at (30,14) from FinalPosition.
            Vector2F textPos = FinalPosition + TextOff + 0.5f * (Size - Canvas.Get.MeasureString(mFontResource.CharMap, mText, mTextSize));
            Canvas.Get.DrawSizedText(textPos, Color, FinalAlpha, mFontResource.CharMap, mTextSize, mText);
        }

        if (RenderBound)
        {
            Canvas.Get.DrawRect(FinalPosition, Size, Color, FinalAlpha);
        }
    }

    private float mClickTime = 0.0f;
    private float mBkgAlpha = 0.0f;
    private string mText = "GuiButton";
    private TextureResource mTexture;
    private FontResource mFontResource;
    private float mTextSize = 12.0f;
}
