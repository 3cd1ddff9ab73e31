/*
 * A vertical slider that holds a value in 0..1, which the user changes by dragging its handle. A
 * press on the handle bound starts a drag. While dragging, each DoLoop maps the cursor's height
 * within the element to the value, raises EventValueChanged when the value changes, and raises
 * EventDragStop when the hold ends. The handle bound that DoLoop hit-tests is only recomputed in
 * DoRender, so a press is tested against the handle from the last rendered frame.
 */
using System;

public class GuiDragValue : GuiElement
{
    public float CurValue
    {
        get { return mCurValue; }
        set { mCurValue = value < mMinValue ? mMinValue : value > mMaxValue ? mMaxValue : value; }
    }

    public RGBColor DraggerColor { get; set; } = RGBColor.Cyan;

    public string EventValueChanged { get; set; } = string.Empty;
    public string EventDragStop { get; set; } = string.Empty;

    protected override bool CanLoop { get { return true; } }

    public GuiDragValue()
    {
        Size = new Vector2F(24.0f, 100.0f);
    }

    protected override void DoLoop()
    {
        if (Input.Get.WasPress && mDraggerBound.ContainsPoint(Core.Get.CanvasCursorPos))
        {
            mDragging = true;
        }
        if (mDragging)
        {
            // Computes maxY minus the cursor y, divided by height. With height 100, a cursor 25
            // short of maxY gives 0.25, and positions past either end clamp to 0 or 1.
            float value = (VisualBound.maxY - Core.Get.CanvasCursorPos.y) / Bound.Height;
            value = value < mMinValue ? mMinValue : value > mMaxValue ? mMaxValue : value;
            if (value != mCurValue)
            {
                mCurValue = value;
                // Events fire only when a name is set.
                if (EventValueChanged.Length > 0)
                {
                    EventHandler.Get.Event(EventValueChanged, this);
                }
            }
            // The drag ends on the first loop without a hold, even if the value was also updated
            // in that loop.
            if (!Input.Get.IsHold)
            { 
                mDragging = false;
                if (EventDragStop.Length > 0)
                {
                    EventHandler.Get.Event(EventDragStop, this);
                }
            }
        }
    }

    protected override void DoRender()
    {
        ComputeDraggerBound();
        // The fill spans from the handle's DownLeft y to the element's far corner. Its alpha grows
        // with the value, reaching 0.8 of FinalAlpha at 1.
        Bound darkerBound = new Bound(new Vector2F(FinalPosition.x, mDraggerBound.DownLeft.y), FinalPosition + Size);
        Canvas.Get.DrawFilledRect(darkerBound, Color, mCurValue * 0.8f * FinalAlpha);
        Canvas.Get.DrawRect(FinalPosition, Size, Color, FinalAlpha);
        Canvas.Get.DrawFilledRect(mDraggerBound, DraggerColor, FinalAlpha);
    }

    private void ComputeDraggerBound()
    {
        // With the fixed 0..1 range, t equals the value. On height 100, t of 0.5 puts the handle
        // centre 50 past FinalPosition.y and t of 1 puts it at FinalPosition.y. The handle is 1.4
        // times the width and a tenth of the height.
        float t = mCurValue / (mMaxValue - mMinValue);
        Vector2F pos = new Vector2F(FinalPosition.x + 0.5f * Bound.Width, FinalPosition.y + (1.0f - t) * Bound.Height);
        Vector2F size = new Vector2F(1.4f * Bound.Width, 0.1f * Bound.Height);
        mDraggerBound = Bound.FromPositionSizeAndPivot(pos, size, Pivot.CENTER);
    }

    private readonly float mMinValue = 0.0f;
    private readonly float mMaxValue = 1.0f;
    private float mCurValue = 0.5f;
    private Bound mDraggerBound;
    private bool mDragging;
}
