using System;

/* Matrix2D represents a transformation matrix like this:
 * (m11 m12 tX)
 * (m21 m22 tY)
 * (0   0   1 )
 * 
 * This can apply transformations such as translation, rotation
 * and scale
 */
public struct Matrix2D
{
    public float m11;
    public float m12;
    public float m21;
    public float m22;
    public float tX;
    public float tY;

    // ----------------------------------------
    // Interface
    // ----------------------------------------

    // identity matrix

    public static readonly Matrix2D Identity = Scale(1);

    // matrices multiplication operator that generates m1 * m2

    public static Matrix2D operator *(Matrix2D m1, Matrix2D m2)
    {
        // Composes so that m1 * m2 applies m2 first and m1 second to a point.
        return new Matrix2D
        {
            m11 = m1.m11 * m2.m11 + m1.m12 * m2.m21,
            m12 = m1.m11 * m2.m12 + m1.m12 * m2.m22,
            m21 = m1.m21 * m2.m11 + m1.m22 * m2.m21,
            m22 = m1.m21 * m2.m12 + m1.m22 * m2.m22,
            tX = m1.m11 * m2.tX + m1.m12 * m2.tY + m1.tX,
            tY = m1.m21 * m2.tX + m1.m22 * m2.tY + m1.tY
        };
    }

    // creates a transformation matrix for 2D translation along the X and Y axis

    public static Matrix2D Translation(float x, float y)
    {
        // Unset fields default to 0, so the linear part must set m11 and m22 to 1 explicitly to be
        // identity.
        return new Matrix2D
        {
            m11 = 1,
            m22 = 1,
            tX = x,
            tY = y
        };
    }

    // creates a transformation matrix for 2D translation using a vector

    public static Matrix2D Translation(Vector2F v)
    {
        return Matrix2D.Translation(v.x, v.y);
    }

    // creates a transformation matrix for 2D rotation around the origin

    public static Matrix2D Rotation(float angleInDegrees)
    {
        // tX and tY stay 0, so the rotation is about the origin; combine with translations to
        // pivot elsewhere.
        var m = new Matrix2D();

        /* the rotation matrix looks like this:
         * (m11 m12 0)
         * (m21 m22 0)
         * (0   0   1)
         * where:
         * m11 =  cos(angle),  m12 = -sin(angle),  m21 = sin(angle),  m22 = cos(angle)
         */

        var angle = angleInDegrees * Math.PI / 180.0;

        var cos = (float)Math.Cos(angle);
        var sin = (float)Math.Sin(angle);

        // With y pointing down on screen, a positive angle turns clockwise as it is seen.
        m.m11 = cos;
        m.m12 = -sin;
        m.m21 = sin;
        m.m22 = cos;

        return m;
    }

    // creates a transformation matrix for 2D uniform scaling i.e. without distortion

    public static  Matrix2D Scale(float scale)
    {
        // The translation stays 0 here; Identity depends on that.
        return new Matrix2D
        {
            m11 = scale,
            m22 = scale
        };
    }

    // applies transformation to points

    public Vector2F ApplyToPoint(Vector2F v)
    {
        return new Vector2F(
            m11 * v.x + m12 * v.y + tX,
            m21 * v.x + m22 * v.y + tY);
    }
}
