/*
 * A two-component float vector value type with length, squared length and componentwise
 * arithmetic. Each operator builds a new vector and leaves its operands unchanged. SqLength skips
 * the square root, so it suits comparing distances. Dividing by zero follows float rules and gives
 * infinities or NaN.
 */
using System;

public struct Vector2F
{
    // ------------------------------
    // Data
    // ------------------------------

    public static readonly Vector2F Zero = new Vector2F(0.0f, 0.0f);

    public float x;
    public float y;

    // ------------------------------
    // Properties
    // ------------------------------

    public float Length { get { return (float)Math.Sqrt(x * x + y * y); } }
    public float SqLength { get { return x * x + y * y; } }

    // ------------------------------
    // Contructors
    // ------------------------------

    public Vector2F(float _x, float _y) { x = _x; y = _y; }

    // ------------------------------
    // Operators
    // ------------------------------

    public static Vector2F operator *(Vector2F v, float f)
    {
        return new Vector2F(f * v.x, f * v.y);
    }

    /// <summary>
    /// The scalar-first form forwards to the vector-first one, so 2 * v and v * 2 give the same
    /// result.
    /// </summary>
    public static Vector2F operator *(float f, Vector2F v)
    {
        return v * f;
    }

    public static Vector2F operator /(Vector2F v, float f)
    {
        return new Vector2F(v.x / f, v.y / f);
    }

    public static Vector2F operator +(Vector2F v1, Vector2F v2)
    {
        return new Vector2F(v1.x + v2.x, v1.y + v2.y);
    }

    public static Vector2F operator -(Vector2F v1, Vector2F v2)
    {
        return new Vector2F(v1.x - v2.x, v1.y - v2.y);
    }

    public static Vector2F operator -(Vector2F v)
    {
        return new Vector2F(-v.x, -v.y);
    }
}
