/// <summary>
/// Fills its rectangle with a texture when one is set, and with the element colour otherwise.
/// RenderAt lets callers draw the same look at any position, size and alpha, and DoRender calls it
/// with the element's own values.
/// </summary>
public class GuiFilledRect : GuiElement
{
    public TextureResource Texture { get { return mTextureResource; } }

    public Ref TextureId
    {
        get { return new Ref(mTextureResource); }
        set { ResourceRef<TextureResource>(ref mTextureResource, value); }
    }

    public bool FlipH { get; set; }
    public bool FlipV { get; set; }

    public void RenderAt(Vector2F pos, Vector2F size, float alpha)
    {
        if (mTextureResource != null)
        {
            // FlipH and FlipV apply only to the textured path.
            Canvas.Get.DrawTexturedRect(pos, size, mTextureResource.Texture, alpha, FlipH, FlipV);
            return;
        }
        Canvas.Get.DrawFilledRect(pos, size, Color, alpha);
    }

    protected override void DoRender()
    {
        RenderAt(FinalPosition, Size, FinalAlpha);
    }

    protected TextureResource mTextureResource;
}
