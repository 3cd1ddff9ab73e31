// table column is bare bones: by itself it doesn't do anything, table needs to parse it to find out it's there
public class GuiTableColumn : PageElement
{
    public string Key { get; set; } = string.Empty;
    public string Text { get; set; } = string.Empty;
    public float Width { get; set; } = 1;

    public Ref TableId
    {
        get { return new Ref(mTable); }
        set { ElementRef(ref mTable, value); }
    }

    private GuiTable mTable;
}
