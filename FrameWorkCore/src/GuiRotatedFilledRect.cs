/// <summary>
/// Fills with texture or colour like its base, but rotated by Angle around the element's Pivot.
/// FlipH and FlipV are not applied.
/// </summary>
public class GuiRotatedFilledRect : GuiFilledRect
{
    public float Angle { get; set; }

    protected override void DoRender()
    {
        if (mTextureResource != null)
        {
            Canvas.Get.DrawRotatedTexturedRect(FinalPosition, Size, mTextureResource.Texture, FinalAlpha, Angle, Pivot);
            return;
        }
        Canvas.Get.DrawRotatedFilledRect(FinalPosition, Size, Color, FinalAlpha, Angle, Pivot);
    }
}
