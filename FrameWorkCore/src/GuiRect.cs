/// <summary>
/// Draws only the outline of the element's rectangle, in its colour.
/// </summary>
public class GuiRect : GuiElement
{
    protected override void DoRender()
    {
        Canvas.Get.DrawRect(FinalPosition, Size, Color, FinalAlpha);
    }
}
