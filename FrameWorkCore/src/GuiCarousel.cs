/*
 * Shows a list of items as a sliding image strip with a previous, main and next image, and writes
 * the main item's two description lines under it. Tapping the main image opens it over a dark
 * backdrop with side arrows, and the back button closes that view. RunTimeInit creates every child
 * element and must run before Setup, which loads a list and resets all state. Each DoLoop turns
 * this frame's input into at most one action, starts the tweens for it and then swaps role indices
 * into the shared mImages array instead of moving textures between elements. Once an action
 * starts, the input it used is marked as handled and input is locked for the length of the
 * animation.
 */
using System.Collections.Generic;

/// <summary>
/// Image carousel.
/// </summary>
public class GuiCarousel : PageElement
{
    /// <summary>
    /// Read only once, when RunTimeInit builds the two description texts.
    /// </summary>
    public RGBColor TextColor { get; set; } = RGBColor.White;

    /// <summary>
    /// Single carousel item aka image with desription.
    /// </summary>
    public class Item
    {
        public readonly string mFile;
        public readonly string mDsc1;
        public readonly string mDsc2;

        public Item(string _file, string _dsc1, string _dsc2)
        {
            mFile = _file;
            mDsc1 = _dsc1;
            mDsc2 = _dsc2;
        }
    }

    private FontResource mFont;
    private TextureResource mFSArrow;

    private float mMainImgH;
    private float mSideImgH;
    private float mImgYPos;

    private GuiText mDesc1;
    private GuiText mDesc2;
    private GuiFilledRect mFSBkg;
    private GuiFilledRect mFSLeftArrow;
    private GuiFilledRect mFSRightArrow;

    /// <summary>
    /// Slots 0-3 form the strip, and their roles rotate through mPrev, mMain, mNext and mOffs.
    /// Slots 4-5 are the full-screen pair, and they rotate through mFSMain and mFSOffs.
    /// </summary>
    private readonly GuiFilledRect[] mImages = new GuiFilledRect[6];
    /// <summary>
    /// Box ratio used by AspectC: a texture wider than 4:3 is fitted by width rather than by
    /// height.
    /// </summary>
    private readonly float mAspect = 4.0f / 3.0f;
    /// <summary>
    /// The same value is used as every tween's duration and as the input lock time, so each
    /// animation and its lock end together.
    /// </summary>
    private static readonly float ANIM_T = 0.35f;

    private readonly List<Item> mItems = new List<Item>();
    /// <summary>
    /// -1 means no items are loaded, and DoLoop then does nothing.
    /// </summary>
    private int mItemIndex = -1;

    /// <summary>
    /// These are indices into mImages, not item indices. Swapping them after a scroll lets each
    /// element keep its texture while it slides into its new role.
    /// </summary>
    private int mMain = 1;
    private int mNext = 2;
    private int mPrev = 0;
    private int mOffs = 3;
    private int mFSMain = 4;
    private int mFSOffs = 5;
    /// <summary>
    /// Selects which set of input checks in DoLoop can fire.
    /// </summary>
    private bool mFullScreen = false;


    protected override bool HidePriority
    {
        get{ return false; }
    }


    protected override bool HideSizeAndPivot
    {
        get{ return false; }
    }


    protected override bool CanLoop
    {
        get{ return true; }
    }


    public Ref FontId
    {
        get { return new Ref(mFont); }
        set { ResourceRef(ref mFont, value); }
    }


    public Ref FSArrowTextureId
    {
        get{ return new Ref(mFSArrow); }
        set{ ResourceRef(ref mFSArrow, value); }
    }


    protected internal override void RunTimeInit() // From BaseElement.
    {
        // The text sits off units from the lower-left corner. The two calls use 25 with size 10
        // and 12 with size 8, so both lines fall in the 25-unit strip that mImgYPos leaves under
        // the images.
        GuiText CreateDesc(int n, float off, float ySize)
        {
            return new GuiText { Name     = Name + "Desc" + n,
                                 Position = Bound.DownLeft - new Vector2F(0, off),
                                 Size     = new Vector2F(SizeX, ySize),
                                 Priority = Priority + 2,
                                 PageId   = PageId,
                                 FontId   = FontId,
                                 Color    = TextColor,
                                 Center   = true,
                                 TextSize = ySize };
        }

        // Each rect is registered with Process as soon as it is built, so all slots exist before
        // Setup touches them.
        GuiFilledRect AddGFRect(string suffix, int priority, Pivot pivot, Ref textureId, float alpha)
        {
            GuiFilledRect e = new GuiFilledRect { Name      = Name + suffix,
                                                  PageId    = PageId,
                                                  Priority  = priority,
                                                  Pivot     = pivot,
                                                  TextureId = textureId,
                                                  Alpha     = alpha };
            Process.AddElement(e);
            return e;
        }

        mDesc1 = CreateDesc(1, 25, 10);
        mDesc2 = CreateDesc(2, 12, 08);
        Process.AddElement(mDesc1);
        Process.AddElement(mDesc2);

        // The main image is 40 units shorter than the element and side images are 60% of that. For
        // example, SizeY 200 gives 160 and 96. Images are centred in the area above the bottom 25
        // units.
        mMainImgH = SizeY - 40;
        mSideImgH = 0.6f * mMainImgH;
        mImgYPos  = Bound.minY + 0.5f * (SizeY - 25);

        for (int i = 0; i < 4; i++)
        {
            // Each strip slot gets its own TextureResource, so Setup and the scroll code can
            // change one slot's file without affecting the others.
            mImages[i]      = AddGFRect("Img" + i, Priority, Pivot.CENTER, new Ref(new TextureResource().Id), 1f);
            mImages[i].PosY = mImgYPos;
        }

        // The full-screen layer starts invisible. Its image slots have no texture until DoLoop
        // copies the main image's TextureId, and the arrows sit above the backdrop.
        mImages[4] = AddGFRect("ImgFS1",   Priority + 2, Pivot.CENTER, new Ref(-1), 0);
        mImages[5] = AddGFRect("ImgFS2",   Priority + 2, Pivot.CENTER, new Ref(-1), 0);
        mFSBkg     = AddGFRect("FSBkg",    Priority + 1, Pivot.CENTER, new Ref(-1), 0);
        mFSLeftArrow  = AddGFRect("FSLeftArrow",  Priority + 3, Pivot.CENTER_LEFT, FSArrowTextureId, 0);
        mFSRightArrow = AddGFRect("FSRightArrow", Priority + 3, Pivot.CENTER_RIGHT, FSArrowTextureId, 0);

        // The backdrop covers the full width and spans y from 0 to Bound.maxY.
        mFSBkg.Position = new Vector2F(Bound.Center.x, 0.5f * Bound.maxY);
        mFSBkg.Size     = new Vector2F(SizeX, Bound.maxY);
        mFSBkg.Color    = RGBColor.Black;

        // The arrows sit 4 units inside each edge, using left and right pivots. The left arrow is
        // flipped, so one texture serves both.
        mFSLeftArrow.Position = new Vector2F(Bound.minX + 4, 0.5f * Bound.maxY);
        mFSLeftArrow.Size = new Vector2F(32, 64);
        mFSLeftArrow.FlipH = true;

        mFSRightArrow.Position = new Vector2F(Bound.maxX - 4, 0.5f * Bound.maxY);
        mFSRightArrow.Size = new Vector2F(32, 64);
    }


    // Scale to fit max x, scale to fit max y.
    private Vector2F AspectC(int imgIdx, float imgH)
    {
        // A texture that is not loaded counts as square.
        float a = mImages[imgIdx].Texture.Texture != null ? mImages[imgIdx].Texture.Texture.AspectRatio : 1.0f;
        // With mAspect 4/3 and imgH 120, a 2:1 texture gives 160 x 80, limited by width. A 1:1
        // texture gives 120 x 120, limited by height.
        return (a > mAspect) ? new Vector2F(imgH * mAspect, imgH * mAspect / a) : new Vector2F(imgH * a, imgH);
    }


    // Scale to fit image to full screen.
    private Vector2F AspectFS()
    {
        // As in AspectC, a texture that is not loaded counts as square.
        float a = mImages[mMain].Texture.Texture != null ? mImages[mMain].Texture.Texture.AspectRatio : 1.0f;
        // Fits the main texture into a box of SizeX by maxY-30. With SizeX 400, the box height is
        // 270. A 2:1 texture would need 540 of width, so height becomes 200 and the result is 400
        // x 200. A 1:1 texture gives 270 x 270.
        Vector2F s = new Vector2F(SizeX, Bound.maxY - 30);
        s.y = (s.y * a) > s.x ? s.x / a : s.y;
        s.x = s.y * a;
        return s;
    }


    /// <summary>
    /// A null or empty list leaves mItemIndex at -1, which keeps DoLoop idle. Otherwise item 0 goes
    /// to the centre and item 1 to the right slot. The left slot stays empty because item 0 has no
    /// predecessor.
    /// </summary>
    public void Setup(List<Item> items)
    {
        // Restores the starting role layout, because earlier scrolls may have rotated it.
        mPrev      = 0;
        mMain      = 1;
        mNext      = 2;
        mOffs      = 3;
        mItems.Clear();
        mItemIndex = -1;
        // A page left in full screen must not reopen in it, with taps on the main image ignored.
        mFullScreen = false;
        // Hides the full-screen layer at once, without a tween.
        mImages[4].Alpha = mImages[5].Alpha = mFSBkg.Alpha = mFSLeftArrow.Alpha = mFSRightArrow.Alpha = 0;

        for (int i = 0; i < 4; i++)
        {
            // Clears every strip texture, so images from a previous list don't show through.
            mImages[i].Texture.File = "";
            mImages[i].Alpha        = 1f;
        }

        if (items == null || items.Count == 0)
            return;

        // The items are copied into mItems, so later edits to the caller's list are not seen.
        mItemIndex = 0;
        mItems.AddRange(items);

        mDesc1.Text = mItems[0].mDsc1;
        mDesc2.Text = mItems[0].mDsc2;

        mImages[mMain].Texture.File = mItems[0].mFile;
        // AspectC reads the slot's texture ratio, so File is assigned before the size is computed.
        mImages[mMain].Size = AspectC(mMain, mMainImgH);
        mImages[mMain].PosX = 0.5f * SizeX;

        if (mItems.Count > 1)
        {
            mImages[mNext].Texture.File = mItems[1].mFile;
            mImages[mNext].Size = AspectC(mNext, mSideImgH);
            mImages[mNext].PosX = (5.0f * SizeX) / 6;
        }
    }


    /// <summary>
    /// Input flags are computed first. The if/else chain then runs at most one of open, close,
    /// scroll left or scroll right. A full-screen scroll also slides the large image, and any
    /// action consumes the input.
    /// </summary>
    protected override void DoLoop()
    {
        if (mItemIndex < 0)
            return;

        // A click counts only when it falls inside the current main image's bound.
        bool tapImage   = !mFullScreen && Input.Get.WasClick && mImages[mMain].Bound.ContainsPoint(Core.Get.CanvasCursorPos);
        bool tapBackBtn = mFullScreen  && Input.Get.WasBackButton;

        // The index bound, not an image's visibility, prevents scrolling past the first item. A
        // click on the left image or a held Left key both qualify.
        bool tapMsgScrollLeft  = !mFullScreen && mItemIndex > 0             &&
                                 ((Input.Get.WasClick && mImages[mPrev].Bound.ContainsPoint(Core.Get.CanvasCursorPos)) || Input.Get.IsKeyHold(InputKey.Left));
        bool tapMsgScrollRight = !mFullScreen && mItemIndex < mItems.Count - 1 &&
                                 ((Input.Get.WasClick && mImages[mNext].Bound.ContainsPoint(Core.Get.CanvasCursorPos)) || Input.Get.IsKeyHold(InputKey.Right));

        // In full screen, the arrows replace the side images as click targets. Arrows are
        // hit-tested even at alpha 0, so the index checks are what stop scrolling at the ends.
        bool tapFSScrollLeft  = mFullScreen  && mItemIndex > 0             &&
                                ((Input.Get.WasClick && mFSLeftArrow.Bound.ContainsPoint(Core.Get.CanvasCursorPos)) || Input.Get.IsKeyHold(InputKey.Left));
        bool tapFSScrollRight = mFullScreen  && mItemIndex < mItems.Count - 1 &&
                                ((Input.Get.WasClick && mFSRightArrow.Bound.ContainsPoint(Core.Get.CanvasCursorPos)) || Input.Get.IsKeyHold(InputKey.Right));

        // Open main image full screen.
        if (tapImage)
        {
            mImages[mFSMain].TextureId = mImages[mMain].TextureId;
            mImages[mFSMain].Alpha     = 1;
            mImages[mFSMain].PosX      = Bound.Center.x;
            mImages[mFSMain].Size      = new Vector2F(100, 100);

            GameUtils tween = GameUtils.Get;
            tween.InterpF(mFSBkg,          nameof(GuiElement.Alpha), 0, 0.85f, 0, ANIM_T);
            // Each arrow fades in only when there is an item in its direction.
            tween.InterpF(mFSLeftArrow,    nameof(GuiElement.Alpha), 0, mItemIndex > 0 ? 0.85f : 0, 0, ANIM_T);
            tween.InterpF(mFSRightArrow,   nameof(GuiElement.Alpha), 0, mItemIndex < mItems.Count - 1 ? 0.85f : 0, 0, ANIM_T);
            // The large image rises from the strip's row to the middle of the area above the
            // bottom 25 units, while growing from the main size to AspectFS.
            tween.InterpF(mImages[mFSMain],   nameof(GuiElement.PosY),  mImgYPos, 0.5f * (Bound.maxY - 25), 0, ANIM_T);
            tween.InterpV2F(mImages[mFSMain], nameof(GuiElement.Size),  mImages[mMain].Size, AspectFS(), 0, ANIM_T);

            mFullScreen = true;
        }

        // Close full screen.
        else if (tapBackBtn)
        {
            GameUtils tween = GameUtils.Get;
            // The backdrop and arrows fade out over the whole time. The image stays opaque for the
            // first 90% while it shrinks back over the main slot, then fades in the last 10%.
            tween.InterpF(mFSBkg,        nameof(GuiElement.Alpha),  0.85f,                 0, 0, ANIM_T);
            tween.InterpF(mFSLeftArrow,  nameof(GuiElement.Alpha),  mFSLeftArrow.Alpha,    0, 0, ANIM_T);
            tween.InterpF(mFSRightArrow, nameof(GuiElement.Alpha),  mFSRightArrow.Alpha,   0, 0, ANIM_T);
            tween.InterpF(mImages[mFSMain], nameof(GuiElement.Alpha), 1, 0, 0.9f * ANIM_T, 0.1f * ANIM_T);
            tween.InterpF(mImages[mFSMain], nameof(GuiElement.PosY),  mImages[mFSMain].PosY, mImgYPos, 0, ANIM_T);
            tween.InterpV2F(mImages[mFSMain], nameof(GuiElement.Size), mImages[mFSMain].Size, AspectC(mMain, mMainImgH), 0, ANIM_T);

            mFullScreen  = false;
        }

        // Scroll left.
        else if (tapMsgScrollLeft || tapFSScrollLeft)
        {
            // The spare slot loads the item two places back, which becomes the new left image. For
            // example, at index 3 it loads item 1, and at index 1 or 0 it loads nothing.
            mImages[mOffs].Texture.File = mItemIndex > 1 ? mItems[mItemIndex - 2].mFile : string.Empty;

            GameUtils tween = GameUtils.Get;
            // The right image shrinks to 4x4, moves to the right edge and fades out. The main
            // image becomes the right image, and the left image becomes the main one. The spare
            // slot grows in from x 0.
            tween.InterpV2F(mImages[mNext], nameof(GuiElement.Size), mImages[mNext].Size, new Vector2F(4, 4), 0, ANIM_T);
            tween.InterpV2F(mImages[mMain], nameof(GuiElement.Size), mImages[mMain].Size, AspectC(mMain, mSideImgH), 0, ANIM_T);
            tween.InterpV2F(mImages[mPrev], nameof(GuiElement.Size), mImages[mPrev].Size, AspectC(mPrev, mMainImgH), 0, ANIM_T);
            tween.InterpV2F(mImages[mOffs], nameof(GuiElement.Size), new Vector2F(4, 4), AspectC(mOffs, mSideImgH), 0, ANIM_T);

            tween.InterpF(mImages[mNext], nameof(GuiElement.PosX),  mImages[mNext].PosX, SizeX, 0, ANIM_T);
            tween.InterpF(mImages[mMain], nameof(GuiElement.PosX),  mImages[mMain].PosX, (5.0f * SizeX) / 6, 0, ANIM_T);
            tween.InterpF(mImages[mPrev], nameof(GuiElement.PosX),  mImages[mPrev].PosX, 0.5f * SizeX, 0, ANIM_T);
            tween.InterpF(mImages[mOffs], nameof(GuiElement.PosX),  0, SizeX / 6f, 0, ANIM_T);

            tween.InterpF(mImages[mNext], nameof(GuiElement.Alpha), 1, 0, 0, ANIM_T);
            tween.InterpF(mImages[mOffs], nameof(GuiElement.Alpha), 0, 1, 0, ANIM_T);

            // Starting from the layout prev 0, main 1, next 2, offs 3, the result is prev 3, main
            // 0, next 1, offs 2. The image that left becomes the spare slot.
            int t = mNext;  mNext = mMain;  mMain = mPrev;  mPrev = mOffs;  mOffs = t;
            mItemIndex--;

            mDesc1.Text = mItems[mItemIndex].mDsc1;
            mDesc2.Text = mItems[mItemIndex].mDsc2;
        }

        // Scroll right.
        else if (tapMsgScrollRight || tapFSScrollRight)
        {
            // Loads the item two places ahead. For example, with 5 items, index 2 loads item 4,
            // and index 3 loads nothing.
            mImages[mOffs].Texture.File = mItemIndex < mItems.Count - 2 ? mItems[mItemIndex + 2].mFile : string.Empty;

            GameUtils tween = GameUtils.Get;
            tween.InterpV2F(mImages[mPrev], nameof(GuiElement.Size), mImages[mPrev].Size, new Vector2F(4, 4), 0, ANIM_T);
            tween.InterpV2F(mImages[mMain], nameof(GuiElement.Size), mImages[mMain].Size, AspectC(mMain, mSideImgH), 0, ANIM_T);
            tween.InterpV2F(mImages[mNext], nameof(GuiElement.Size), mImages[mNext].Size, AspectC(mNext, mMainImgH), 0, ANIM_T);
            tween.InterpV2F(mImages[mOffs], nameof(GuiElement.Size), new Vector2F(4, 4), AspectC(mOffs, mSideImgH), 0, ANIM_T);

            tween.InterpF(mImages[mPrev], nameof(GuiElement.PosX),  mImages[mPrev].PosX, 0, 0, ANIM_T);
            tween.InterpF(mImages[mMain], nameof(GuiElement.PosX),  mImages[mMain].PosX, SizeX / 6f, 0, ANIM_T);
            tween.InterpF(mImages[mNext], nameof(GuiElement.PosX),  mImages[mNext].PosX, 0.5f * SizeX, 0, ANIM_T);
            tween.InterpF(mImages[mOffs], nameof(GuiElement.PosX),  SizeX, 5.0f * SizeX / 6, 0, ANIM_T);

            tween.InterpF(mImages[mPrev], nameof(GuiElement.Alpha), 1, 0, 0, ANIM_T);
            tween.InterpF(mImages[mOffs], nameof(GuiElement.Alpha), 0, 1, 0, ANIM_T);

            // Starting from the layout prev 0, main 1, next 2, offs 3, the result is prev 1, main
            // 2, next 3, offs 0.
            int t = mPrev;  mPrev = mMain;  mMain = mNext;  mNext = mOffs;  mOffs = t;
            mItemIndex++;

            mDesc1.Text = mItems[mItemIndex].mDsc1;
            mDesc2.Text = mItems[mItemIndex].mDsc2;
        }

        // Runs after the role swap, so mImages[mMain] already holds the new item. Its texture goes
        // to the spare full-screen slot, which slides in from one side while the old image leaves
        // by the other.
        if (tapFSScrollLeft || tapFSScrollRight)
        {
            // Full image has changed - move it.
            mImages[mFSOffs].TextureId = mImages[mMain].TextureId;
            mImages[mFSOffs].Size      = AspectFS();
            mImages[mFSOffs].PosY      = 0.5f * (Bound.maxY - 25);
            mImages[mFSOffs].Alpha     = 1;

            GameUtils tween = GameUtils.Get;
            // On a left scroll, the new image enters from -Center.x and the old one exits past
            // CanvasW + Center.x. A right scroll mirrors this.
            tween.InterpF(mImages[mFSOffs], nameof(GuiElement.PosX),  tapFSScrollLeft ? -Bound.Center.x : Core.CanvasW + Bound.Center.x, Bound.Center.x, 0, ANIM_T);
            tween.InterpF(mImages[mFSMain], nameof(GuiElement.PosX),  Bound.Center.x, tapFSScrollLeft ? Core.CanvasW + Bound.Center.x : -Bound.Center.x, 0, ANIM_T);

            // Arrow visibility is recomputed from the updated index.
            tween.InterpF(mFSLeftArrow,  nameof(GuiElement.Alpha), mFSLeftArrow.Alpha,  mItemIndex > 0 ? 0.85f : 0, 0, ANIM_T);
            tween.InterpF(mFSRightArrow, nameof(GuiElement.Alpha), mFSRightArrow.Alpha, mItemIndex < mItems.Count - 1 ? 0.85f : 0, 0, ANIM_T);

            // Swap full sreen main and offs.
            int t = mFSMain;  mFSMain = mFSOffs;  mFSOffs = t;
        }

        // Marks mouse and keyboard input as handled and locks input for ANIM_T, so a held key does
        // not start the next step while the animation is still running.
        if (tapImage || tapBackBtn || tapMsgScrollLeft || tapMsgScrollRight || tapFSScrollLeft || tapFSScrollRight)
        {
            Input.Get.MouseOrTouchProcessed = true;
            Input.Get.KeyboardProcessed     = true;
            Input.Get.LockInputFor(ANIM_T);
        }
    }
}
