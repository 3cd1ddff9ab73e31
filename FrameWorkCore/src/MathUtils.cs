using System;

public class MathUtils
{
    // useful conversion functions
    public static float DegToRad(float angle) { return (float)(angle * Math.PI / 180.0); }
    public static float RadToDeg(float angle) { return (float)(angle * 180.0 / Math.PI); }

    // returns the length of an hypotenuse
    public static float Diagonal(float w, float h)
    {
        return (float)Math.Sqrt(w * w + h * h);
    }

    // returns the A, B and C parameters of the line equation Ax + By = C. Only one of A or B can be zero.
    public static bool GetLineAbc(Vector2F p1, Vector2F p2, out float a, out float b, out float c)
    {
        // Outputs are zeroed first so the out parameters hold zeros when false is returned.
        a = 0.0f;
        b = 0.0f;
        c = 0.0f;

        // Points closer than 0.01 in x are treated as a vertical line x = p1.x (b stays 0).
        if (Math.Abs(p1.x - p2.x) < 0.01f)
        {
            // Two nearly equal points define no line.
            if (Math.Abs(p1.y - p2.y) < 0.01f)
                return false;

            a = 1.0f;
            c = p1.x;

            return true;
        }

        // Here the line is normalised so that b is 1; for (0,0) to (2,2), a is -1 and c is 0.
        a = (p2.y - p1.y) / (p1.x - p2.x);
        b = 1;
        c = a * p1.x + p1.y;

        return true;
    }

    // returns the intersection between two lines
    public static bool GetLinesIntersection2D(Vector2F p1, Vector2F p2, Vector2F q1, Vector2F q2, out Vector2F i)
    {
        i = Vector2F.Zero;

        float a1, b1, c1;

        if (!GetLineAbc(p1, p2, out a1, out b1, out c1))
            return false;

        float a2, b2, c2;

        if (!GetLineAbc(q1, q2, out a2, out b2, out c2))
            return false;

        // A nearly zero a1 means line one is near-horizontal, so y is solved through b1, which is
        // 1 on that branch.
        if (Math.Abs(a1) < 0.01f)
        {
            var det = a2 * b1 - b2 * a1;

            // A tiny determinant means the lines are parallel or nearly so, and no intersection is
            // reported.
            if (Math.Abs(det) < 0.01f)
                return false;

            i.x = (c2 * b1 - b2 * c1) / det;
            i.y = (c1 - a1 * i.x) / b1;
        }
        else
        {
            var det = a1 * b2 - a2 * b1;

            if (Math.Abs(det) < 0.01f)
                return false;

            i.y = (c2 * a1 - a2 * c1) / det;
            i.x = (c1 - b1 * i.y) / a1;
        }

        return true;
    }

}
