/// <summary>
/// An invisible area that marks mouse or touch input as processed whenever the cursor is over it,
/// without firing any event.
/// </summary>
public class GuiInputBlock : GuiElement
{
    protected override bool CanLoop { get { return true; } }
    protected override bool CanRender { get { return false; } }

    protected override void DoLoop()
    {
        if (Bound.FromPositionAndSize(FinalPosition, Size).ContainsPoint(Core.Get.CanvasCursorPos))
        {
            Input.Get.MouseOrTouchProcessed = true;
        }
    }
}
