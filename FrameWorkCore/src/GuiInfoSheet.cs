/*
 * Builds a two-column table of labels and values from a dictionary. GuiInfoSheetRow elements
 * describe the rows and point at the sheet they belong to. Setup collects the rows that reference
 * this sheet, orders them by UserInt, looks up their keys and creates a label text and a value
 * text for each row that has data, stacking them downward. AnimateIn then fades those texts in one
 * after another, in creation order. RunTimeInit only draws an optional outline.
 */
using System.Collections.Generic;

/// <summary>
/// Config type for info sheet row. A row consists of a Key - a part of name within a data dictionary, and a Text
/// which is a name of this recort on a human language.
/// </summary>
public class GuiInfoSheetRow : PageElement
{
    private GuiInfoSheet mInfoSheet;

    /// <summary>
    /// Holds one dictionary key, or several joined by '-' or '|'.
    /// </summary>
    public string Key { get; set; } = string.Empty;
    public string Text { get; set; } = string.Empty;
    /// <summary>
    /// Adds a gap of 0.36 row heights above the row.
    /// </summary>
    public bool Space { get; set; } = false;

    public Ref InfoSheetId
    {
        get { return new Ref(mInfoSheet); }
        set { ElementRef(ref mInfoSheet, value); }
    }
}


/// <summary>
/// Area with a set of texts: key and value in rows, evenly distributed, a rows belongs to an InfoSheet in this area.
/// </summary>
public class GuiInfoSheet : PageElement
{
    public RGBColor TextColor { get; set; } = RGBColor.White;
    public float TextSize  { get; set; } = 12f;
    /// <summary>
    /// The fraction of the row width given to the label column; the value column starts there.
    /// </summary>
    public float Divider { get; set; } = 0.42f;
    public bool RenderBound { get; set; } = true;

    private FontResource mFont;

    private readonly List<GuiText> mGuiTexts = new List<GuiText>();


    public Ref FontId
    {
        get { return new Ref(mFont); }
        set { ResourceRef(ref mFont, value); }
    }


    protected override bool HideSizeAndPivot
    {
        get{ return false; }
    }


    protected internal override void RunTimeInit() // From BaseElement.
    {
        if (!RenderBound)
            return;
        GuiRect guiRect = new GuiRect { Name = Name + "_bound",
                                        Position = Bound.UpLeft,
                                        Size = Size,
                                        PageId = PageId,
                                        Color = TextColor };

        Process.AddElement(guiRect);
    }


    public void Setup(Dictionary<string, object> dict)
    {
        // Removes the texts from a previous call, so Setup can be repeated.
        mGuiTexts.ForEach(gt => Process.RemoveElement(gt));
        mGuiTexts.Clear();

        List<GuiInfoSheetRow> infoRows = GetReferencingObjects<GuiInfoSheetRow>();
        // Rows are shown in ascending UserInt order.
        infoRows.Sort((GuiInfoSheetRow r1, GuiInfoSheetRow r2) => { return r1.UserInt - r2.UserInt; });

        // With TextSize 12, this gives a margin of 3, a row height of 12.6 and a usable width of
        // SizeX - 6.
        float margin = 0.25f * TextSize;
        float ySize = TextSize * 1.05f;
        float rowSizeX = SizeX - (2 * margin);
        Vector2F pos = Bound.UpLeft + new Vector2F(margin, margin);

        foreach (GuiInfoSheetRow sheetRow in infoRows)
        {
            string rowValue = string.Empty;

            // Take single or double key to describe a value preceeding by a dished or by slash.
            bool      dishedKey  = sheetRow.Key.IndexOf('-') > 0;
            string[]  keys       = sheetRow.Key.Split(dishedKey ? '-' : '|');
            string    separator  = dishedKey ? " - " : " / ";

            foreach (string key in keys)
            {
                if (dict.ContainsKey(key))
                {
                    // Missing keys, values that are not strings and empty strings are all skipped.
                    string val = dict[key] as string;  // Parse and add it.
                    if (val != null && val.Length > 0)
                        rowValue += ((rowValue.Length > 0) ? separator : "") + val;
                }
            }

            // A row with no value creates no texts and takes no vertical space.
            if (rowValue.Length > 0)
            {
                // Header.
                GuiText gtHeader = new GuiText { Name        = Name + "_" + sheetRow.Key + "_header",
                                                 Position    = pos + new Vector2F(0, sheetRow.Space ? 0.36f * ySize : 0),
                                                 Size        = new Vector2F(Divider * rowSizeX, ySize),
                                                 RenderBound = false,
                                                 PageId      = PageId,
                                                 Color       = TextColor,
                                                 FontId      = FontId,
                                                 TextSize    = TextSize,
                                                 Text        = sheetRow.Text + ":" };

                // We need to compile value name.
                GuiText gtValue = new GuiText { Name        = Name + "_" + sheetRow.Key + "_data",
                                                Position    = pos + new Vector2F(Divider * rowSizeX, sheetRow.Space ? 0.36f * ySize : 0),
                                                Size        = new Vector2F((1 - Divider) * rowSizeX, ySize),
                                                RenderBound = false,
                                                PageId      = PageId,
                                                Color       = TextColor,
                                                FontId      = FontId,
                                                TextSize    = TextSize,
                                                Text        = rowValue };

                Process.AddElement(gtHeader);
                Process.AddElement(gtValue);

                mGuiTexts.Add(gtHeader);
                mGuiTexts.Add(gtValue);

                // A spaced row moves down 1.36 row heights, covering its own 0.36 shift. For
                // example, a height of 12.6 gives a step of 17.136.
                pos.y += (sheetRow.Space ? 1.36f : 1) * ySize;
            }
        }
    }


    /// <summary>
    /// Each text starts delayBetweenElements after the previous one, label before value. For
    /// example, delay 0.5 and step 0.1 start the texts at 0.5, 0.6, 0.7 and so on. Colour goes from
    /// fromColor to the text's current colour.
    /// </summary>
    public void AnimateIn(float delay, float oneElementTime, float delayBetweenElements, RGBColor fromColor)
    {
        float t = delay;
        foreach (GuiText gt in mGuiTexts)
        {
            GameUtils.Get.InterpF(gt,  nameof(GuiElement.Alpha), 0, 1, t, oneElementTime);
            GameUtils.Get.InterpRGB(gt, nameof(GuiText.Color), fromColor, gt.Color, t, oneElementTime);
            t += delayBetweenElements;
        }
    }
}
