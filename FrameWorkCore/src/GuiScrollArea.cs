/*
 * Vertical scroll container. Each frame, DoLoop turns a drag, an arrow or paging key, or a held
 * arrow tile into an offset change. It clamps that change so content stays between the guard lines
 * and adds it to ScrollOffsetY, which IsElementInside and AlphaMultiplierForElement add to element
 * bounds. When a drag ends, its sampled speed becomes inertia that decays by 800 units per second
 * squared. Content extents come from the bounds of objects referencing the area and are cached
 * until _Refresh is assigned. ProcessArrows lazily creates up and down arrow tiles and fades them
 * when scrollability changes.
 */
using System;

public class GuiScrollArea : PageElement
{
    /// <summary>
    /// Starts true so the first DoLoop measures content extents; assigning _Refresh sets it again.
    /// </summary>
    private bool mRefreshScrollArea = true;
    private TextureResource mArrowTexture;

    // there's not much space for touch button - make it bigger in that case 
    public float ArrowSizeMul { get; set; } = 1;

    /// <summary>
    /// Write-only trigger: any assigned value schedules a re-measure on the next DoLoop, and
    /// reading always gives false.
    /// </summary>
    public bool _Refresh
    {
        get { return false; }
        set { mRefreshScrollArea = true; } 
    }
    public Ref ArrowTexture
    {
        get { return new Ref(mArrowTexture); }
        set { ResourceRef(ref mArrowTexture, value); }
    }

    public float GuardBandY
    {
        get { return mGuardBandY; }
        // Floored at 4, so 2 becomes 4 while 20 stays 20. The band is also the divisor in
        // AlphaMultiplierForElement, so the floor keeps it non-zero.
        set { mGuardBandY = value > 4 ? value : 4; }
    }


    /// <summary>
    /// Added to element bounds; a positive offset moves content down, revealing what lies above.
    /// </summary>
    public float ScrollOffsetY { get; private set; }
    /// <summary>
    /// Keeps looping while a drag or inertia is active even after the page stops being loopable, so
    /// momentum runs out instead of freezing.
    /// </summary>
    protected override bool Loopable { get { return base.Loopable || mInputScrolling || mInertiaSpeedY != 0; } }
    protected override bool CanLoop { get { return true; } }

    protected override bool HideSizeAndPivot { get { return false; } }

    /// <summary>
    /// Inverted sentinels: with no referencing objects they stay this way and satisfy the
    /// nothing-to-scroll test in DoLoop.
    /// </summary>
    private float mElementsMinY = 1000000, mElementsMaxY = -1000000;
    private float mGuardBandY = 20;

    public GuiScrollArea()
    {
    }

    public void Reset()
    {
        mInputScrolling = false;
        mLastInputY = 0;
        ScrollOffsetY = 0;
        mInertiaSpeedY = 0;
        mBounceYCorrection = 0;
    }

    public bool IsElementInside(GuiElement el)
    {
        // True only when the shifted element lies entirely inside the area; a partly visible
        // element counts as outside.
        return el.Bound.minY + ScrollOffsetY >= Bound.minY && el.Bound.maxY + ScrollOffsetY <= Bound.maxY;
    }

    /// <summary>
    /// Returns 0 for an element crossing the area edge, 1 for one inside both guard lines, and
    /// otherwise a ramp over the band. For an area from 0 to 200 with band 20 and a shifted element
    /// from 10 to 30: min(10, 170) / 20 = 0.5.
    /// </summary>
    public float AlphaMultiplierForElement(GuiElement el)
    {
        float top = el.Bound.minY + ScrollOffsetY;
        float bot = el.Bound.maxY + ScrollOffsetY;
        float uppFade = Bound.minY + mGuardBandY;
        float lowFade = Bound.maxY - mGuardBandY;

        // cull
        if (top < Bound.minY || bot > Bound.maxY) { return 0; }

        // full alpha
        if (top >= uppFade && bot <= lowFade) { return 1; }

        // fade alpha
        return Math.Min(top - Bound.minY, Bound.maxY - bot) / mGuardBandY;
    }

    protected override void DoLoop()
    {
        // MODIFY SCROLL OFFSET

        // start
        bool mouseDown = false, endScroll = false;
        // A page that is hidden or mid-slide (non-zero render offset) blocks new presses and ends
        // any running drag.
        bool pageActive = mPage == null || mPage.Visible && mPage.RenderOffX == 0 && mPage.RenderOffY == 0;
        if (pageActive && !mInputScrolling && Input.Get.WasPress)
        {
            if (Bound.ContainsPoint(Core.Get.CanvasCursorPos))
            {
                mouseDown = true;
            }
        }

        // end scrolling because input ended
        if (pageActive && mInputScrolling && !Input.Get.IsHold)
        {
            endScroll = true;
        }
        // end scrolling because parent page faded away
        else if (!pageActive && mInputScrolling)
        {
            endScroll = true;
        }

        
        if (mouseDown)
        {
            mInputScrolling = true;
            mLastInputY = Core.Get.CanvasCursorPos.y;
        }
        else if (endScroll)
        {
            // The speed sampled during the drag becomes inertia, and the samples are cleared so
            // the next drag starts fresh.
            mInertiaSpeedY = mInputYSampler.GetSignedSpeed();
            mInputYSampler.ClearSamples();
            mInputScrolling = false;
        }

        // continue without input
        if (pageActive && !mInputScrolling)
        {
            // key input
            if (Input.Get.IsKeyHold(InputKey.Up)) { mInertiaSpeedY = Bound.Height; }
            else if (Input.Get.IsKeyHold(InputKey.Down)) { mInertiaSpeedY = -Bound.Height; }
            else if (Input.Get.IsKeyHold(InputKey.PgUp)) { mInertiaSpeedY = 2 * Bound.Height; }
            else if (Input.Get.IsKeyHold(InputKey.PgDown)) { mInertiaSpeedY = -2 * Bound.Height; }
            else if (Input.Get.WasKeyPress(InputKey.Home)) { mInertiaSpeedY = 2 * (mElementsMaxY - mElementsMinY); }
            else if (Input.Get.WasKeyPress(InputKey.End)) { mInertiaSpeedY = -2 * (mElementsMaxY - mElementsMinY); }
        }

        // arrow touch
        if (pageActive && Input.Get.IsHold)
        {
            // Holding an arrow tile, like holding Up or Down, resets inertia to one area height
            // per second every frame and cancels a drag, so decay barely acts while held. Home and
            // End use twice the content span, so one press crosses the whole list.
            if (mArrowUpTile != null && mArrowUpTile.Bound.ContainsPoint(Core.Get.CanvasCursorPos))
            {
                mInertiaSpeedY = Bound.Height;
                mInputScrolling = false;
            }
            else if (mArrowDownTile != null && mArrowDownTile.Bound.ContainsPoint(Core.Get.CanvasCursorPos))
            {
                mInertiaSpeedY = -Bound.Height;
                mInputScrolling = false;
            }
        }

        // update finger input
        float changeOffY = 0;
        // While dragging, the offset follows the cursor's vertical movement since the last frame,
        // and each position feeds the speed sampler.
        if (mInputScrolling)
        {
            float posY = Core.Get.CanvasCursorPos.y;
            changeOffY = posY - mLastInputY;
            mInputYSampler.Sample(posY);
            mLastInputY = posY;
        }
        else if (mInertiaSpeedY != 0)
        {
            // Inertia decays toward zero without crossing it. For example, speed 400 with Delta
            // 0.1 becomes 320 and moves the offset by 32.
            if (mInertiaSpeedY > 0)
            {
                mInertiaSpeedY -= 800 * SystemTime.Delta;
                mInertiaSpeedY = mInertiaSpeedY < 0 ? 0 : mInertiaSpeedY;
            }
            else
            {
                mInertiaSpeedY += 800 * SystemTime.Delta;
                mInertiaSpeedY = mInertiaSpeedY > 0 ? 0 : mInertiaSpeedY;
            }

            changeOffY = mInertiaSpeedY * SystemTime.Delta;
        }


        // MAINTAIN SCROLL OFFSET

        // find top and bottom-most elements
        if (mRefreshScrollArea)
        {
            // Sentinels are reset before taking the min and max over all referencing objects'
            // bounds, which are read without the scroll offset.
            mElementsMinY = 1000000;
            mElementsMaxY = -1000000;
            foreach (BaseObject obj in ReferencingObjects)
            {
                Bound b = obj.Bound;
                if (b.minY < mElementsMinY) { mElementsMinY = b.minY; }
                if (b.maxY > mElementsMaxY) { mElementsMaxY = b.maxY; }
            }
            mRefreshScrollArea = false;
        }

        // there's nothing to scroll
        if (mElementsMinY >= Bound.minY + mGuardBandY && mElementsMaxY <= Bound.maxY - mGuardBandY)
        {
            // When content fits between both guard lines, this frame's change is discarded,
            // inertia included.
            changeOffY = 0;
        }
        else if (changeOffY != 0) // clamp
        {
            if (changeOffY < 0)
            {
                // Measures how far the content bottom sits below the lower guard line, a line that
                // moves up by the bounce band while dragging. With maxY 200, band 20, content
                // bottom 250, offset -20 and no drag, the distance is 230 - 180 = 50, so a change
                // of -70 is cut to -50.
                float yDiffToBottom = mElementsMaxY + ScrollOffsetY - (Bound.maxY - mGuardBandY - (mInputScrolling ? mBounceBandY : 0));
                changeOffY = yDiffToBottom > 0 ? Math.Max(changeOffY, -yDiffToBottom) : 0;
                // During a drag, content may pass the guard line by up to the bounce band. The
                // overshoot measured at the frame's start is stored and added back after the drag
                // ends.
                if (mInputScrolling && yDiffToBottom < mBounceBandY) // hold on
                {
                    mBounceYCorrection = mBounceBandY - yDiffToBottom;
                }
            }
            else
            {
                // Mirror of the bottom case: how far the content top sits above the upper guard
                // line, with the same bounce allowance while dragging.
                float yDiffToTop = Bound.minY + mGuardBandY - mElementsMinY - ScrollOffsetY + (mInputScrolling ? mBounceBandY : 0);
                changeOffY = yDiffToTop > 0 ? Math.Min(changeOffY, yDiffToTop) : 0;
                if (mInputScrolling && yDiffToTop < mBounceBandY) // hold on
                {
                    mBounceYCorrection = yDiffToTop - mBounceBandY;
                }
            }

            // the change offset
            ScrollOffsetY += changeOffY;
        }


        // UPDATE BOUNCE

        if (!mInputScrolling && mBounceYCorrection != 0)
        {
            // Applied once, after the drag has ended, so overshot content snaps back to the guard
            // line.
            ScrollOffsetY += mBounceYCorrection;
            mBounceYCorrection = 0;
        }

        
        // TOP-BOT ARROWS
        ProcessArrows();
    }

    private GuiFilledRect mArrowUpTile, mArrowDownTile;
    private InterpolatorFloat mArrowUpAlphaInterpolator, mArrowDownAlphaInterpolator;
    private void ProcessArrows()
    {
        float arrowPadding = 4;
        // Scrollability with a 1 unit tolerance: up means content lies above the upper guard line,
        // down means content lies below the lower one.
        bool moveUp = Bound.minY + mGuardBandY - (mElementsMinY + ScrollOffsetY) > 1;
        bool moveDown = mElementsMaxY + ScrollOffsetY - (Bound.maxY - mGuardBandY) > 1;

        // create arrow tiles
        if (mArrowTexture != null && mArrowUpTile == null && mArrowDownTile == null)
        {
            // Tiles and interpolators are built once, on the first loop that has an arrow texture.
            // They start fully shown or hidden, with no fade.
            mArrowUpTile = CreateAndAddArrowTile(mArrowTexture, false);
            mArrowDownTile = CreateAndAddArrowTile(mArrowTexture, true);
            mArrowUpAlphaInterpolator = CreateAndAddArrowAlphaInterpolator(mArrowUpTile);
            mArrowDownAlphaInterpolator = CreateAndAddArrowAlphaInterpolator(mArrowDownTile);

            // place on scroll area
            mArrowUpTile.Position = Bound.UpRight - new Vector2F(arrowPadding + mArrowUpTile.SizeX, -arrowPadding);
            // Each tile is inset 4 units from its corner. The up tile's top is 4 below the area
            // top; the down tile's bottom is 4 above the area bottom, since its top is placed a
            // further tile height higher.
            mArrowDownTile.Position = Bound.DownRight - new Vector2F(arrowPadding + mArrowDownTile.SizeX, +arrowPadding + mArrowDownTile.SizeY);
            mArrowUpTile.Alpha = moveUp ? 1.0f : 0.0f;
            mArrowDownTile.Alpha = moveDown ? 1.0f : 0.0f;
            mOldCanScrollUp = moveUp;
            mOldCanScrollDown = moveDown;
        }

        // start interpolation if changes to arrow vis
        if (moveUp != mOldCanScrollUp && mArrowUpTile != null)
        {
            // The fade starts from the tile's current alpha, so a change during a fade continues
            // smoothly. The stored flag makes this fire only on a change.
            mArrowUpAlphaInterpolator.Float1 = mArrowUpTile.Alpha;
            mArrowUpAlphaInterpolator.Float2 = moveUp ? 1.0f : 0.0f;
            mArrowUpAlphaInterpolator._Run = true;
            mOldCanScrollUp = moveUp;
        }
        if (moveDown != mOldCanScrollDown && mArrowDownTile != null)
        {
            mArrowDownAlphaInterpolator.Float1 = mArrowDownTile.Alpha;
            mArrowDownAlphaInterpolator.Float2 = moveDown ? 1.0f : 0.0f;
            mArrowDownAlphaInterpolator._Run = true;
            mOldCanScrollDown = moveDown;
        }
    }

    private GuiFilledRect CreateAndAddArrowTile(TextureResource arrowTexture, bool flipV)
    {
        GuiFilledRect tile = new GuiFilledRect();
        tile.Name = Name + "ArrowTile";
        // A square of 24 units scaled by ArrowSizeMul, never below 4: 0.45 gives 10.8, and 0.1
        // gives 4.
        tile.Size = new Vector2F(Math.Max(4, 24 * ArrowSizeMul), Math.Max(4, 24 * ArrowSizeMul));
        tile.Pivot = Pivot.UP_LEFT;
        tile.Priority = Priority;
        tile.TextureId = new Ref(arrowTexture);
        tile.PageId = PageId;
        tile.FlipV = flipV;
        // Requires Process to be non-null.
        Process.AddElement(tile);
        return tile;
    }

    private InterpolatorFloat CreateAndAddArrowAlphaInterpolator(GuiFilledRect arrowTile)
    {
        InterpolatorFloat interpolator = new InterpolatorFloat();
        interpolator.Name = Name + "ArrowTileAlphaInterpolator";
        interpolator.ObjId = new Ref(arrowTile);
        interpolator.Property = "Alpha";
        interpolator.Delay = 0.5f;
        interpolator.Time = 1.5f;
        interpolator.Exp = 2;
        Process.AddElement(interpolator);
        return interpolator;
    }

    // INPUT
    private FloatValSampler mInputYSampler = new FloatValSampler(0.05f);
    private bool mInputScrolling = false;
    private float mLastInputY = 0;

    // INERTIA
    private float mInertiaSpeedY;
    /// <summary>
    /// Extra distance a drag may push content past a guard line before it is snapped back.
    /// </summary>
    private readonly float mBounceBandY = 4;
    private float mBounceYCorrection;

    // ARROWS
    private bool mOldCanScrollUp;
    /// <summary>
    /// Last seen scrollability, compared each frame so arrow fades start only on a change.
    /// </summary>
    private bool mOldCanScrollDown;
}
