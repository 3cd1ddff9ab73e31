/// <summary>
/// Lays out a JSON array as a vertical, scrollable page on top of the container backdrop. Each
/// entry may add a text, an image and a link. Layout settings carry over from one entry to the next
/// until an entry overrides them. Every created element is placed by Append, which attaches it to
/// one scroll area and advances the running y position. Without JSON data, no scroll area is
/// created.
/// </summary>
public class GuiMarkup : GuiJsonData
{
    protected internal override void RunTimeInit() // From BaseElement.
    {
        // Adds the backdrop and input block before the content.
        base.RunTimeInit();

        JsonRead json = Json;

        if (json == null || json.Count <= 0)
            return;

        mScrollArea = new GuiScrollArea { Name          = Name + "ScrollArea",
                                          Position      = Bound.UpLeft,
                                          Size          = Size,
                                          PageId        = PageId,
                                          GuardBandY    = 8,
                                          ArrowTexture  = ArrowTexture,
                                          ArrowSizeMul  = 0.6f };

        Process.AddElement(mScrollArea);

        // Each key read uses the current value as its default, so a setting stays in effect for
        // later entries.
        int xoffs    = 0;
        int seps     = 0;
        int imgw     = 0;
        int imgh     = 0;
        int textSize = 12;
        bool center  = true;
        string color = "255, 255, 255";

        // Content starts below the top guard band.
        float yPos = Bound.minY + mScrollArea.GuardBandY;

        void Append(GuiElement elem)
        {
            elem.PageId = PageId;
            elem.Priority = Priority;
            elem.ScrollAreaId = new Ref(mScrollArea.Id);
            Process.AddElement(elem);

            // The gap grows with textSize and seps. For example, textSize 12 and seps 2 add 12 x
            // 1.2 = 14.4 after the element.
            yPos += elem.SizeY + textSize * (0.5f * seps + 0.2f);
        }

        for (int e = 0; e < json.Count; e++)
        {
            xoffs    = json.IntForKey(e, "offx", xoffs);
            seps     = json.IntForKey(e, "seps", seps);
            imgw     = json.IntForKey(e, "imgw", imgw);
            imgh     = json.IntForKey(e, "imgh", imgh);
            center   = json.BoolForKey(e, "center", center);
            textSize = json.IntForKey(e, "size", textSize);
            color    = json.StringForKey(e, "color", color);

            // The lookup tries "text" first, then the key for the current language, for example
            // "textDE" for "de", then "textEN". If none exists, the text is null and no text
            // element is added.
            string textID = "text" + Loc.Get.Lang.ToUpper();
            string text   = json.StringForKey(e, json.HasKey(e, "text") ? "text" : json.HasKey(e, textID) ? textID : "textEN", null);
            string image  = json.StringForKey(e, "image", null);
            string link   = json.StringForKey(e, "link", null);

            if (text != null)
            {
                // If the colour string does not parse, the text falls back to white.
                RGBColor c = (RGBColor) (Reflection.StringToValue(color, typeof(RGBColor)) ?? RGBColor.White);

                GuiText gt = new GuiText { Name     = Name + "Text" + e,
                                           Position = new Vector2F(Bound.minX + 8 + xoffs, yPos),
                                           Size     = new Vector2F(SizeX - 16 - xoffs, textSize),
                                           Center   = center,
                                           Color    = c,
                                           FontId   = FontId,
                                           TextSize = textSize,
                                           Text     = text };

                // The height is set from the wrapped text before Append, so the next element
                // starts below the last line.
                gt._Wrap = true;
                gt.SizeY = gt.GetWrappedTextHeight(false);

                Append(gt);
            }

            if (image != null)
            {
                TextureResource tex = new TextureResource { Name = Name + "Tex" + e,
                                                            File = image };

                // An image whose texture fails to load is skipped and takes no space.
                if (tex.Ok)
                {
                    // Texture size - defult
                    float aspect = tex.Texture.AspectRatio;
                    Vector2F iSize = tex.Texture.Size.ToV2F();

                    // If both dimensions are given, they are used as they are. With only imgw 200
                    // and aspect 2, the size is 200 x 100. With neither, the texture's own size is
                    // used.
                    Vector2F size = (imgw > 0 && imgh > 0) ? new Vector2F(imgw, imgh) :
                                    (imgw > 0)             ? new Vector2F(imgw, imgw / aspect) :
                                    (imgh > 0)             ? new Vector2F(imgh * aspect, imgh) :
                                    iSize;

                    GuiFilledRect gfRect = new GuiFilledRect { Name = Name + "Img" + e,
                                                               Position = new Vector2F((center ? (Bound.Center.x - 0.5f * size.x) : Bound.minX + 8) + xoffs, yPos),
                                                               Size = size,
                                                               TextureId = new Ref(tex.Id) };

                    Append(gfRect);
                }
            }

            if (link != null)
            {
                // The button is as wide as the measured link text. Clicking it opens the button's
                // own text as a URL.
                float w = Canvas.Get.MeasureString(mFont.CharMap, link, textSize).x;

                GuiButton gb = new GuiButton
                {
                    Name = Name + "Link" + e,
                        Position = new Vector2F((center ? (Bound.Center.x - 0.5f * w) : Bound.minX + 8) + xoffs, yPos),
                        Size = new Vector2F(w, textSize),
                        Color = RGBColor.Cyan,
                        Text = link,
                        FontId = FontId,
                        TextSize = textSize,
                        RenderBound = false,
                        ClickCallback = (btn) =>
                    {
                        NetServices.Get.OpenURL(btn.Text);
                    }
                };

                Append(gb);
            }
        }
    }
}
