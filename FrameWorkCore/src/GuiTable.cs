/*
 * Builds a sortable table from JSON rows at run time. RunTimeInit reads the GuiTableColumn objects
 * referencing the table and lays out one header button per column, a sorting arrow, a separator, a
 * GuiScrollArea and the highlight rects. FillRowsWithData then creates one GuiText per cell inside
 * the scroll area. Clicking a header sorts or reverses mRows and rewrites each cell's Y. The hover
 * and click setup calls collect the cells named with a column's prefix; once any exist, DoLoop
 * fires callbacks and moves the hover row and the pulsing selection rect.
 */
using System.Collections.Generic;
using System;

public class GuiTable : GuiJsonData
{
    // HOVER
    public void SetupHoverColumns(Action<GuiTable, GuiText> hoverCbk, string[] columns)
    { SetupCallback(ref mHoverLambda, mHoverItems, hoverCbk, columns); }

    // CLICK
    public void SetupClickColumns(Action<GuiTable, GuiText> clickCbk, string[] columns)
    { SetupCallback(ref mClickLambda, mClickItems, clickCbk, columns); }

    // userdata
    public float FooterSpace { get; set; }

    // overrides
    protected override bool CanLoop { get { return mHoverItems.Count > 0 || mClickItems.Count > 0; } }
    /// <summary>
    /// Rebuilds one callback slot. It clears the old items, then for each column keeps the scroll
    /// area's GuiText cells whose names start with that column's prefix. Columns without cells are
    /// skipped, and the callback is kept only if some column matched, so a null callback or no
    /// match leaves the slot empty. Uses mScrollArea, so it must run after RunTimeInit.
    /// </summary>
    private void SetupCallback(ref Action<GuiTable, GuiText> refLambda, Dictionary<string, List<GuiText>> refItems, Action<GuiTable, GuiText> cbk, string[] columns)
    {
        refItems.Clear();
        refLambda = null;
        if (cbk == null) { return; }
        foreach (string col in columns)
        {
            string itemPrefix = GetRowIdentifierPrefix(col);
            List<GuiText> colItems = mScrollArea.GetReferencingObjects<GuiText>();
            // The trailing _I keeps column prefixes apart: for a table T, the prefix T_a_I does
            // not match the cell T_ab_I0.
            colItems.RemoveAll((GuiText item) => { return !item.Name.StartsWith(itemPrefix); });
            if (colItems.Count > 0)
            {
                refItems[col] = colItems;
            }
        }

        refLambda = refItems.Count > 0 ? cbk : null;
    }


    protected internal override void RunTimeInit()
    {
        base.RunTimeInit();

        // columns
        List<GuiTableColumn> columns = GetReferencingObjects<GuiTableColumn>();
        // With no columns, nothing is built: no headers, no scroll area and no rows.
        if (columns.Count == 0) { return; }

        // Average column weight. Each header gets SizeX / count, scaled by weight / average, so
        // the widths add up to SizeX. With SizeX 200 and weights 1 and 3: average 2, base 100,
        // widths 50 and 150.
        float normWidth = 0;
        columns.ForEach((GuiTableColumn o) => { normWidth += o.Width; });
        normWidth /= columns.Count;


        // HEADERS
        int columnNum = 0;
        float xPos = 0;
        float width = SizeX / columns.Count;
        float headerHeight = 1.2f * TextSize;
        foreach (GuiTableColumn col in columns)
        {
            GuiButton headerButton = new GuiButton();
            headerButton.Name = GetHeaderButtonIdentifier(col.Key);
            headerButton.Position = Bound.UpLeft + new Vector2F(xPos, 0);
            headerButton.Size = new Vector2F(width * (col.Width / normWidth), headerHeight);

            headerButton.RenderBound = false;
            headerButton.PageId = PageId;
            headerButton.Priority = Priority;

            headerButton.Color = TextColor;
            headerButton.FontId = FontId;
            headerButton.TextSize = TextSize;
            headerButton.Text = Loc.L(col.Text);
            headerButton.ClickCallback = HeaderClicked;
            // UserString carries the JSON key used to read each cell; UserInt is the column index
            // used to pick a row's cell when sorting.
            headerButton.UserString = col.Key;
            headerButton.UserInt = columnNum++;
            
            mHeaders.Add(headerButton);
            xPos += headerButton.SizeX;

            Process.AddElement(headerButton);
        }
        // JsonSortColIdx is used when it indexes a header; otherwise the first column is used. It
        // only sets where the arrow starts, since rows keep JSON order.
        int sortColIdx = JsonSortColIdx >= 0 && JsonSortColIdx < mHeaders.Count ? JsonSortColIdx : 0;

        // sorting arrow
        mSortingArrow = new GuiFilledRect();
        mSortingArrow.Name =Name + "SortingArrow";
        mSortingArrow.Size = new Vector2F(0.5f * headerHeight, 0.5f * headerHeight);
        mSortingArrow.Position = new Vector2F(mHeaders[sortColIdx].Bound.maxX - 20 - 0.5f * headerHeight, Bound.minY + 0.3f * headerHeight);
        mSortingArrow.PageId = PageId;
        mSortingArrow.Priority = Priority;
        mSortingArrow.TextureId = ArrowTexture;
        // Records which header the arrow marks; HeaderClicked compares this to the clicked
        // button's name.
        mSortingArrow.UserString = mHeaders[sortColIdx].Name;
        Process.AddElement(mSortingArrow);

        GuiFilledRect separator = new GuiFilledRect();
        separator.Name = Name + "Separator";
        separator.Position = Bound.UpLeft + new Vector2F(20, 1.1f * headerHeight);
        separator.Size = new Vector2F(SizeX - 40, 2);
        separator.PageId = PageId;
        separator.Priority = Priority;
        separator.Color = TextColor;
        Process.AddElement(separator);


        // SCROLLING AREA
        mScrollArea = new GuiScrollArea();
        mScrollArea.Name = Name + "ScrollArea";
        // The scroll area starts at the separator and takes the remaining height minus
        // FooterSpace. Its guard band is 6, three separator heights.
        mScrollArea.Position = new Vector2F(Bound.minX, separator.Bound.minY);
        mScrollArea.Size = new Vector2F(Size.x, Size.y - (separator.Bound.minY - Bound.minY) - FooterSpace);
        mScrollArea.PageId = PageId;
        mScrollArea.GuardBandY = 3 * separator.SizeY;
        mScrollArea.ArrowTexture = ArrowTexture;
        mScrollArea.ArrowSizeMul = 0.45f;
        Process.AddElement(mScrollArea);

        // HOVER
        mHoverRow = new GuiFilledRect();
        mHoverRow.Name = Name + "HoverRowHightlight";
        mHoverRow.Size = new Vector2F(SizeX, TextSize);
        // The hover row and selection rect move with the scroll area and stay hidden until DoLoop
        // finds the cursor over a row or a clickable cell.
        mHoverRow.Position = new Vector2F(0, GetRowYPos(0));
        mHoverRow.PageId = PageId;
        mHoverRow.Priority = Priority;
        mHoverRow.ScrollAreaId = new Ref(mScrollArea);
        mHoverRow.Color = HoverColor;
        mHoverRow.Alpha = 0.3f;
        mHoverRow.Visible = false;
        Process.AddElement(mHoverRow);

        // selection
        mSelectionRect = new GuiRect();
        mSelectionRect.Name = Name + "SelectionRect";
        mSelectionRect.Size = new Vector2F(SizeX, TextSize);
        mSelectionRect.Position = new Vector2F(0, GetRowYPos(0));
        mSelectionRect.PageId = PageId;
        mSelectionRect.Priority = Priority;
        mSelectionRect.ScrollAreaId = new Ref(mScrollArea);
        mSelectionRect.Color = ClickableColor;
        mSelectionRect.Visible = false;
        Process.AddElement(mSelectionRect);


        // ROWS
        FillRowsWithData();
    }

    // user data
    public RGBColor TextColor { get; set; } = RGBColor.White;
    public RGBColor HoverColor { get; set; } = RGBColor.Violet;
    public RGBColor ClickableColor { get; set; } = RGBColor.Blue;
    public float TextSize { get; set; } = 12;
    public int JsonSortColIdx { get; set; } = -1;



    // headers
    private readonly List<GuiButton> mHeaders = new List<GuiButton>();
    private GuiFilledRect mSortingArrow;
    private GuiFilledRect mHoverRow;
    private GuiRect mSelectionRect;
    // stores an nx1 'matrix' of items - the columns, that get hovered or clicked
    private readonly Dictionary<string, List<GuiText>> mHoverItems = new Dictionary<string, List<GuiText>>();
    private readonly Dictionary<string, List<GuiText>> mClickItems = new Dictionary<string, List<GuiText>>();
    private Vector2F mCursorPos = Vector2F.Zero;

    // row
    private class Row
    {
        /// <summary>
        /// Cells in header order, plus the JSON row index used as a tie-breaker and to restore JSON
        /// order.
        /// </summary>
        internal readonly List<GuiText> mItems;
        internal readonly int mIndex = -1;
        internal Row(int index, List<GuiText> items) { mIndex = index; mItems = items; }
    }
    private readonly List<Row> mRows = new List<Row>();
    private void FillRowsWithData()
    {
        JsonRead json = Json;
        // No JSON, or zero rows, leaves the table with headers only.
        if (json == null || json.Count <= 0) { return; }

        // rows
        for (int rowIdx = 0; rowIdx < json.Count; rowIdx++)
        {
            List<GuiText> items = new List<GuiText>();
            foreach (GuiButton header in mHeaders)
            {
                // Each cell reads the value under its header's key for this row. Its name is the
                // column prefix plus the row index, which SetupCallback matches on.
                string text = json.StringForKey(rowIdx, header.UserString);
                GuiText item = new GuiText();
                item.Name = GetRowIdentifierPrefix(header.UserString) + rowIdx;
                item.Position = new Vector2F(header.PosX, GetRowYPos(rowIdx));
                item.Size = new Vector2F(header.SizeX, TextSize);
                item.Center = true;
                item.PageId = PageId;
                item.Priority = Priority + 1;
                item.ScrollAreaId = new Ref(mScrollArea);
                item.Color = TextColor;
                item.FontId = FontId;
                item.TextSize = 0.85f * TextSize;
                item.Text = text;
                item.UserInt = rowIdx;


                // refine text for better sorting
                string usText = item.Text;
                // Builds the sort key. A value with units is left-padded with 6 minus
                // CountLeadingNumbers zeros, and ",0" is added when there is no comma. If
                // CountLeadingNumbers gives 2 for "10,55", the width is 6 - 2 + 5 = 9, giving
                // "000010,55", which sorts before "000100,55".
                if (StringUtils.IsValueInUnits(usText, ','))
                {
                    // 10,55 < 100,55
                    usText = usText.PadLeft(6 - StringUtils.CountLeadingNumbers(usText) + usText.Length, '0');
                    // 100 < 100,55
                    if (usText.IndexOf(',') == -1)
                    {
                        usText = usText.Insert(StringUtils.CountLeadingNumbers(usText), ",0");
                    }
                }
                // UserString holds the sort key; the displayed Text is unchanged.
                item.UserString = usText;


                Process.AddElement(item);
                items.Add(item);
            }
            mRows.Add(new Row(rowIdx, items));
        }
    }

    // callback
    GuiText mHoverItem;
    Action<GuiTable, GuiText> mHoverLambda; // delegate needs to be different from callbacks in process as null condition is checked on them first
    Action<GuiTable, GuiText> mClickLambda; // same
    private void UpdateHoverItem(GuiText hoverItem)
    {
        // Fires when the hovered cell changes, and on every call with null, so cursor movement
        // over empty space reports null repeatedly.
        if (hoverItem != mHoverItem || hoverItem == null)
        {
            mHoverItem = hoverItem;
            // Null when only click columns are set up.
            mHoverLambda?.Invoke(this, hoverItem);
        }
    }


    // callback: if we're already sorted in wanted order, only reverse
    // if not, we have to go all the way std::sort and place data into the rows
    private void HeaderClicked(GuiButton sender)
    {
        // same one as before, reverse 
        if (mSortingArrow.UserString.Equals(sender.Name))
        {
            // flip
            mSortingArrow.FlipV = !mSortingArrow.FlipV;
            // Reversing also reverses the order of tied rows, which a fresh sort would keep in
            // JSON order.
            mRows.Reverse();

        }
        // different one, sort std style
        else
        {
            // setup arrow
            mSortingArrow.Position = new Vector2F(sender.Bound.maxX - 20 - mSortingArrow.SizeX, sender.Bound.minY + 0.3f * sender.SizeY);
            // Clicking a different header moves the arrow there, shows it unflipped and does a
            // full sort.
            mSortingArrow.UserString = sender.Name;
            mSortingArrow.FlipV = false;

            // generator of order that's sorted primarily, and that maintains original order if equal
            if (sender.UserInt == JsonSortColIdx)
            {
                // For the JsonSortColIdx column, rows go back to JSON order by index instead of
                // comparing cell text.
                mRows.Sort((Row r1, Row r2) => { return r1.mIndex.CompareTo(r2.mIndex); });
            }
            // generate column sorted order
            else
            {
                mRows.Sort((Row r1, Row r2) => 
                {
                    // Compares the sort keys of the clicked column's cells. Ties fall back to row
                    // index, which keeps equal rows in JSON order even though List.Sort is not
                    // stable.
                    int comp = r1.mItems[sender.UserInt].UserString.CompareTo(r2.mItems[sender.UserInt].UserString);
                    if (comp != 0) { return comp; }
                    return r1.mIndex.CompareTo(r2.mIndex);
                });
            }
        }

        // reposition rows in their new order
        for (int rowIdx = 0; rowIdx < mRows.Count; rowIdx++)
        {
            // Only Y changes; the row at list position 2 moves to scroll top + guard band + 2 ×
            // TextSize.
            foreach (GuiText item in mRows[rowIdx].mItems) { item.PosY = GetRowYPos(rowIdx); }
        }
    }

    private string GetHeaderButtonIdentifier(string column)
    { return Name + "_" + column; }
    private string GetRowIdentifierPrefix(string column)
    { return GetHeaderButtonIdentifier(column) + "_I"; }

    /// <summary>
    /// Rows are TextSize apart, starting one guard band below the scroll area top. With top 100,
    /// band 6 and size 12, row 2 is at 130.
    /// </summary>
    private float GetRowYPos(int rowIdx)
    { return mScrollArea.Bound.minY + mScrollArea.GuardBandY + rowIdx * TextSize; }

    /// <summary>
    /// PER FRAME STUFF
    /// </summary>
    protected override void DoLoop()
    {
        // hover + select callbacks
        GuiText CallbackItemUnderCursor(Dictionary<string, List<GuiText>> items)
        {
            // cull
            if (!mScrollArea.Bound.ContainsPoint(mCursorPos)) { return null; }

            // search for item
            foreach (KeyValuePair<string, List<GuiText>> pair in items)
            {
                // All cells of a column share X and width, so the first cell tests the whole
                // column. The list is never empty because SetupCallback drops empty columns. Cells
                // with FinalAlpha 0 are skipped.
                if (pair.Value[0].VisualBound.XInBound(mCursorPos.x))
                {
                    foreach (GuiText item in pair.Value)
                    {
                        if (item.VisualBound.YInBound(mCursorPos.y) && item.FinalAlpha > 0) { return item; }
                    }
                }
            }

            return null;
        }

        // input
        float time = SystemTime.Time % 5;
        // The selection rect pulses on a 5 second cycle: TextColor for 4 s, 0.5 s toward
        // ClickableColor, then 0.5 s back. At 4.25 s it is halfway.
        mSelectionRect.Color = time < 4 ? TextColor : time < 4.5f ? RGBColor.Lerp(TextColor, ClickableColor, (time - 4) * 2) : RGBColor.Lerp(ClickableColor, TextColor, (time - 4.5f) * 2);
        // Clicks are handled before the movement check, so a click with a still cursor still
        // counts.
        if (Input.Get.WasClick && mClickLambda != null)
        {
            GuiText clicked = CallbackItemUnderCursor(mClickItems);
            // Rows may have scrolled under a still cursor, so the hover follows the click first.
            if (clicked != null) { UpdateHoverItem(CallbackItemUnderCursor(mHoverItems)); mClickLambda(this, clicked); }
        }

        // track significant movement to reduce cpu usage
        if ((Core.Get.CanvasCursorPos - mCursorPos).Length < 1) { return; }
        // Cursor moves under 1 unit returned early above, leaving hover and highlights unchanged.
        mCursorPos = Core.Get.CanvasCursorPos;

        // hover
        UpdateHoverItem(CallbackItemUnderCursor(mHoverItems));

        // hover and selection rects
        mHoverRow.Visible = false;
        // Both highlights are hidden first and shown again only if the cursor is inside the scroll
        // area over a row or a clickable cell.
        mSelectionRect.Visible = false;
        if (mScrollArea.Bound.ContainsPoint(mCursorPos))
        {
            // hover
            foreach (Row row in mRows)
            {
                // The row's first cell is its vertical probe; the hover row snaps to that cell's
                // position.
                if (row.mItems[0].VisualBound.YInBound(mCursorPos.y))
                {
                    mHoverRow.Position = row.mItems[0].Position;
                    mHoverRow.Visible = true;
                    break;
                }
            }

            // selectionable
            GuiText selectable = CallbackItemUnderCursor(mClickItems);
            // The selection rect covers only the clickable cell under the cursor.
            if (selectable != null)
            {
                mSelectionRect.Position = selectable.Position;
                mSelectionRect.Size = selectable.Size;
                mSelectionRect.Visible = true;
            }
        }
    }
}
