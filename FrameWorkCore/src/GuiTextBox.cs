/// <summary>
/// Sets up a scrolling text panel. RunTimeInit adds a GuiScrollArea covering the box, with an 8
/// unit guard band and arrows at 0.6 size, plus a backdrop rect in the box's color.
/// InitFromTextFile then adds one wrapped GuiText per file line, tied to that scroll area.
/// </summary>
public class GuiTextBox : GuiContainer
{
    protected internal override void RunTimeInit()
    {
        base.RunTimeInit();

        // scrollarea
        mScrollArea = new GuiScrollArea();
        mScrollArea.Name = Name + "ScrollArea";
        mScrollArea.Position = Bound.UpLeft;
        mScrollArea.Size = Size;
        mScrollArea.PageId = PageId;
        mScrollArea.GuardBandY = 8;
        mScrollArea.ArrowTexture = ArrowTexture;
        mScrollArea.ArrowSizeMul = 0.6f;
        Process.AddElement(mScrollArea);

        // backdrop 
        GuiRect backdrop = new GuiRect();
        backdrop.Name = Name + "Rect";
        backdrop.Position = Position;
        backdrop.Size = Size;
        backdrop.Pivot = Pivot;
        backdrop.PageId = PageId;
        backdrop.Priority = Priority;
        backdrop.Color = Color;
        Process.AddElement(backdrop);
    }

    public void InitFromTextFile(string textFile)
    {
        // read file
        int fileId = FileIO.Get.OpenFileR(textFile, true, false);
        if (fileId == -1) { return; }

        // add as elements
        float posY = Bound.minY + mScrollArea.GuardBandY;
        string line = null;
        int lineIdx = 0;
        while ((line = FileIO.Get.ReadLine(fileId)) != null)
        {
            GuiText text = new GuiText();
            text.Name = Name + "Text" + lineIdx++;
            text.Position = new Vector2F(Bound.minX + 8, posY);
            text.Size = new Vector2F(SizeX - 16, TextSize);
            text.PageId = PageId;
            text.Priority = Priority;
            text.ScrollAreaId = new Ref(mScrollArea);
            text.Color = Color;
            text.FontId = FontId;
            text.TextSize = TextSize;
            text.Text = line;
            text._Wrap = true;
            text.SizeY = text.GetWrappedTextHeight(false);
            Process.AddElement(text);

            posY += text.SizeY;
        }

        // close file
        FileIO.Get.CloseFile(fileId);
    }

    // user data
    public float TextSize { get; set; } = 12;
    public RGBColor Color { get; set; } = RGBColor.White;
}
