/*
 * Draws a string in a chosen font, either on one line or word-wrapped to the element's width, and
 * optionally centred. Setting _Wrap computes mWrapIndices, which holds pairs of inclusive start
 * and end indices into mText, one pair per line. Setting Text clears them, so wrapping must be
 * requested again after the text changes. DoRender and GetWrappedTextHeight both stack lines at
 * the measured text height, with a gap of 0.2 of that height between lines.
 */
using System;
using System.Collections.Generic;

public class GuiText : GuiElement
{
    public Ref FontId
    {
        get { return new Ref(mFontResource); }
        set { ResourceRef<FontResource>(ref mFontResource, value); }
    }

    public bool Center { get; set; }
    public bool RenderBound { get; set; }

    public string Text
    {
        get { return mText; }
        set { mText = value == null ? string.Empty : (value.StartsWith("lk") || value.StartsWith("^lk")) ? Loc.L(value) : value; mWrapIndices = null; }
    }

    public float TextSize
    {
        get { return mTextSize; }
        // Clamped to 8..2048.
        set { mTextSize = value < 8.0f ? 8.0f : value > 2048.0f ? 2048.0f : value; }
    }

    /// <summary>
    /// Always reads false, and any assignment, true or false, recomputes the wrap.
    /// </summary>
    public bool _Wrap
    {
        get { return false; }
        set { ComputeWrapIndices(); }
    }

    public GuiText()
    {
        Size = new Vector2F(180.0f, 36.0f);
    }

    public void RenderAt(Vector2F position, float alpha, string text)
    {
        if (mFontResource == null || mFontResource.CharMap == null)
        {
            return;
        }
        Canvas.Get.DrawSizedText(position, Color, alpha, mFontResource.CharMap, mTextSize, text);
    }

    public float GetNonWrappedTextWidth()
    {
        return GetTextDimensions(mText).x;
    }

    /// <summary>
    /// Two lines at unit height 20 give 2*20 + 1*4 = 44, or 48 with includeLastGap. Unwrapped text
    /// counts as one line.
    /// </summary>
    public float GetWrappedTextHeight(bool includeLastGap)
    {
        float unitHeight = GetTextDimensions(mText).y;
        float gapHeight = 0.2f * unitHeight;
        int count = mWrapIndices == null ? 1 : (mWrapIndices.Count / 2);
        int gapCount = includeLastGap ? count : count - 1;
        return count * unitHeight + gapCount * gapHeight;
    }

    protected override void DoRender()
    {
        if (mWrapIndices == null)
        {
            Vector2F position = Center ? FinalPosition + 0.5f * (Size - GetTextDimensions(mText)) : FinalPosition;
            RenderAt(position, FinalAlpha, mText);
        }
        else
        {
            int lineCount = mWrapIndices.Count / 2;
            float unitHeight = GetTextDimensions(mText).y;
            float gapHeight = 0.2f * unitHeight;
            Vector2F position = FinalPosition;
            float xOriginal = position.x;
            if (Center)
            {
                // Centres the whole block vertically. Three lines at unit height 10 sum to 30 +
                // 2*2 = 34, so on height 50 the first line starts 8 down.
                float lineSum = lineCount * unitHeight + (lineCount - 1) * gapHeight;
                position.y += 0.5f * (Size.y - lineSum);
            }
            for (int i = 0; i < lineCount; ++i)
            {
                int beg = mWrapIndices[2 * i];
                int end = mWrapIndices[2 * i + 1];
                // The end index is inclusive, hence the +1.
                string line = mText.Substring(beg, end - beg + 1);
                if (Center)
                {
                    float lineWidth = GetTextDimensions(line).x;
                    position.x = xOriginal + 0.5f * (Size.x - lineWidth);
                }
                RenderAt(position, FinalAlpha, line);
                position.y += unitHeight + gapHeight;
            }
        }
        if (RenderBound)
        {
            Canvas.Get.DrawRect(FinalPosition, Size, Color, FinalAlpha);
        }
    }

    private Vector2F GetTextDimensions(string text)
    {
        if (mFontResource != null && mFontResource.CharMap != null && text != null && text.Length > 0)
        {
            return Canvas.Get.MeasureString(mFontResource.CharMap, text, mTextSize);
        }
        // Without a usable font, or with null or empty text, the size is 8 by 8.
        return new Vector2F(8.0f, 8.0f);
    }

    private void ComputeWrapIndices()
    {
        mWrapIndices = null;
        // No wrap is made without a font, for empty or blank text, or for text that already fits
        // the bound width.
        if (mFontResource == null || mFontResource.CharMap == null || mText.Length == 0 || mText.Trim().Length == 0 || GetTextDimensions(mText).x <= Bound.Width)
        {
            return;
        }

        mWrapIndices = new List<int>();
        int beg = GetFirstCharacterIndex(0);
        int end = GetLastCharacterIndex(beg);

        // Fills lines word by word: each pass measures the current line extended by the next word.
        // If that is wider than the bound, the current line is stored and the next word starts a
        // new one. For "aa bb cc", where "aa bb" fits but "aa bb cc" does not, the lines are 0..4
        // and 6..7.
        while (end < mText.Length - 1)
        {
            int nextBeg = GetFirstCharacterIndex(end + 1);
            // Only trailing spaces remain, and they are left off the last line.
            if (nextBeg == (-1))
            {
                break;
            }
            int nextEnd = GetLastCharacterIndex(nextBeg);

            // A single word wider than the bound still becomes a line of its own and is not split.
            if (GetTextDimensions(mText.Substring(beg, nextEnd - beg + 1)).x > Bound.Width)
            {
                mWrapIndices.Add(beg);
                mWrapIndices.Add(end);
                beg = nextBeg;
            }

            end = nextEnd;
        }

        mWrapIndices.Add(beg);
        mWrapIndices.Add(end);
    }

    /// <summary>
    /// Returns the first non-space index at or after index, or -1 when only spaces remain.
    /// </summary>
    private int GetFirstCharacterIndex(int index)
    {
        int len = mText.Length;
        for (int i = index; i < len; ++i)
        {
            if (mText[i] != ' ')
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Returns the index just before the next space, which is the end of the word starting at
    /// index. Returns the last index when no space follows.
    /// </summary>
    private int GetLastCharacterIndex(int index)
    {
        int len = mText.Length;
        for (int i = index; i < len; ++i)
        {
            if (mText[i] == ' ')
            {
                return i - 1;
            }
        }
        return len - 1;
    }

    private FontResource mFontResource;
    /// <summary>
    /// Null means single-line rendering; otherwise it holds flat (begin, end) pairs, one per line.
    /// </summary>
    private List<int> mWrapIndices;
    private string mText = "Text";
    private float mTextSize = 12.0f;
}
