/*
 * Axis-aligned rectangle stored as min and max corners, where minY is the "up" edge and maxY the
 * "down" edge, as the UpLeft and DownRight properties show. Both constructors sort their inputs so
 * that min never exceeds max. The factories place a bound from a position, a size and a pivot. The
 * point, axis and overlap tests all count the edges as inside.
 */
using System;

public struct Bound
{
    public static readonly Bound Zero = new Bound(0, 0, 0, 0);

    public float minX;
    public float minY;
    public float maxX;
    public float maxY;

    /// <summary>
    /// Width and Height are non-negative only while the public fields keep the order that the
    /// constructors set.
    /// </summary>
    public float Width { get { return maxX - minX; } }
    public float Height { get { return maxY - minY; } }
    public float DiagonalF { get { return (float)Math.Sqrt(Width * Width + Height * Height); } }

    public static Bound FromPositionAndSize(Vector2F p, Vector2F s)
    {
        return new Bound(p, p + s);
    }

    /// <summary>
    /// Shifts p so that the named pivot point of the result lands on p. For example, CENTER with
    /// p=(10,10) and s=(4,2) gives a bound from (8,9) to (12,11).
    /// </summary>
    public static Bound FromPositionSizeAndPivot(Vector2F p, Vector2F s, Pivot pivot)
    {
        switch (pivot)
        {
            case Pivot.CENTER:          return FromPositionAndSize(p - .5f * s, s);
            case Pivot.UP_LEFT:         return FromPositionAndSize(p, s);
            case Pivot.DOWN_RIGHT:      return FromPositionAndSize(p - s, s);
            case Pivot.UP_RIGHT:        return FromPositionAndSize(p - new Vector2F(s.x, 0), s);
            case Pivot.DOWN_LEFT:       return FromPositionAndSize(p - new Vector2F(0, s.y), s);
            case Pivot.UP_CENTER:       return FromPositionAndSize(p - new Vector2F(.5f * s.x, 0), s);
            case Pivot.CENTER_LEFT:     return FromPositionAndSize(p - new Vector2F(0, .5f * s.y), s);
            case Pivot.CENTER_RIGHT:    return FromPositionAndSize(p - new Vector2F(s.x, .5f * s.y), s);
        }
        // DOWN_CENTER, and any value not matched above, falls through to here and puts p at the
        // bottom middle.
        return FromPositionAndSize(p - new Vector2F(.5f * s.x, s.y), s);
    }

    /* Properties */

    public Vector2F UpLeft { get { return new Vector2F(minX, minY); } }
    public Vector2F UpCenter { get { return new Vector2F(.5f * (minX + maxX), minY); } }
    public Vector2F UpRight { get { return new Vector2F(maxX, minY); } }
    public Vector2F CenterLeft { get { return new Vector2F(minX, .5f * (minY + maxY)); } }
    public Vector2F Center { get { return new Vector2F(.5f * (minX + maxX), .5f * (minY + maxY)); } }
    public Vector2F CenterRight { get { return new Vector2F(maxX, .5f * (minY + maxY)); } }
    public Vector2F DownLeft { get { return new Vector2F(minX, maxY); } }
    public Vector2F DownCenter { get { return new Vector2F(.5f * (minX + maxX), maxY); } }
    public Vector2F DownRight { get { return new Vector2F(maxX, maxY); } }

    public Vector2F Size { get { return new Vector2F(Width, Height); } }

    /* Factories */

    public Bound(float _x1, float _y1, float _x2, float _y2)
    {
        // Sorting means that Bound(5,2,1,8) yields minX=1, maxX=5, minY=2 and maxY=8.
        minX = (_x1 < _x2 ? _x1 : _x2);
        minY = (_y1 < _y2 ? _y1 : _y2);
        maxX = (_x1 < _x2 ? _x2 : _x1);
        maxY = (_y1 < _y2 ? _y2 : _y1);
    }

    public Bound(Vector2F p1, Vector2F p2)
    {
        minX = (p1.x < p2.x ? p1.x : p2.x);
        minY = (p1.y < p2.y ? p1.y : p2.y);
        maxX = (p1.x < p2.x ? p2.x : p1.x);
        maxY = (p1.y < p2.y ? p2.y : p1.y);
    }

    /* Interface */

    public bool ContainsPoint(float x, float y)
    {
        // Both edges are inclusive, so a point exactly on the border is contained.
        return x >= minX && x <= maxX && y >= minY && y <= maxY;
    }

    public bool ContainsPoint(Vector2F p)
    {
        return p.x >= minX && p.x <= maxX && p.y >= minY && p.y <= maxY;
    }

    public bool XInBound(float x)
    {
        return x >= minX && x <= maxX;
    }

    public bool YInBound(float y)
    {
        return y >= minY && y <= maxY;
    }

    public bool Overlap(Bound b)
    {
        // Edges that only touch count as overlapping, for example maxX=5 against b.minX=5.
        return maxX >= b.minX && minX <= b.maxX && maxY >= b.minY && minY <= b.maxY;
    }

    public bool HOverlap(Bound b, float tolerance)
    {
        // The tolerance widens only this bound, and only on X, so bounds up to that gap apart
        // still match.
        return maxX + tolerance >= b.minX && minX - tolerance <= b.maxX;
    }

    public bool VOverlap(Bound b, float tolerance)
    {
        return maxY + tolerance >= b.minY && minY - tolerance <= b.maxY;
    }

    public Bound Expand(float f)
    {
        // A negative f shrinks the bound. If f goes past half the size, the constructor swaps the
        // edges: width 2 with f=-3 becomes minX+3 and maxX-3, giving width 4 rather than a
        // negative width.
        return new Bound(minX - f, minY - f, maxX + f, maxY + f);
    }
}
