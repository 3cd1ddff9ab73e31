/*
 * A three-float vector with addition, subtraction, scaling by a float, length control, a cross
 * product and axis-angle rotation. It also carries color values through ToRGBColor. Normalize and
 * SetLength overwrite this value, while Normalized and OfLength return a new vector.
 */
using System;

public struct Vector3F
{
    // ------------------------------
    // Data
    // ------------------------------

    public static readonly Vector3F Zero = new Vector3F(0.0f, 0.0f, 0.0f);

    public float x;
    public float y;
    public float z;

    // ------------------------------
    // Properties
    // ------------------------------

    public float Length { get { return (float)Math.Sqrt(x * x + y * y + z * z); } }

    // ------------------------------
    // Contructors
    // ------------------------------

    public Vector3F(float _x, float _y, float _z) { x = _x; y = _y; z = _z; }

    // ------------------------------
    // Operators
    // ------------------------------

    public static Vector3F operator *(Vector3F v, float f)
    {
        // Only the vector-times-float order is defined in this struct.
        return new Vector3F(f * v.x, f * v.y, f * v.z);
    }

    public static Vector3F operator +(Vector3F v1, Vector3F v2)
    {
        return new Vector3F(v1.x + v2.x, v1.y + v2.y, v1.z + v2.z);
    }

    public static Vector3F operator -(Vector3F v1, Vector3F v2)
    {
        return new Vector3F(v1.x - v2.x, v1.y - v2.y, v1.z - v2.z);
    }

    // ------------------------------
    // Interface
    // ------------------------------

    public RGBColor ToRGBColor()
    {
        // Components are truncated and then clamped to 0..255 by the RGBColor constructor.
        return new RGBColor((int)x, (int)y, (int)z);
    }

    // normalizes this instance to unary length (length of 1)
    public void Normalize()
    {
        SetLength(1f);
    }

    // sets this instance length to a given length
    public void SetLength(float newLength)
    {
        var l = this.Length;

        // A zero-length vector is left unchanged, which avoids dividing by zero.
        if (l > 0.0f)
            this = this * (newLength / l);
    }

    // returns a normalized version of this instance (unary length)
    public Vector3F Normalized()
    {
        return OfLength(1.0f);
    }

    // returns a stechted/cutted version of this instance (given length)
    public Vector3F OfLength(float newLength)
    {
        var l = this.Length;

        // A zero vector is returned as is for the same reason.
        return l <= 0.0f ? this : this * (newLength / l);
    }

    // calculates cross product
    public Vector3F Cross(Vector3F v)
    {
        // (1,0,0) crossed with (0,1,0) gives (0,0,1).
        return new Vector3F(y * v.z - z * v.y, z * v.x - x * v.z, x * v.y - y * v.x);
    }

    // rotates a vector around the given vector with the given angle (in radians)
    public Vector3F Rotate(Vector3F around, float angle)
    {
        // This applies the axis-angle rotation matrix, which rotates without scaling only when
        // around has length 1, and around is not normalized here. Rotating (1,0,0) around (0,0,1)
        // by pi/2 gives (0,1,0).
        var c = (float)System.Math.Cos(angle);
        var s = (float)System.Math.Sin(angle);
        var invC = 1.0f - c;

        // These are the (1 - cos) terms shared by the matrix entries.
        var xc = around.x * invC;
        var yc = around.y * invC;
        var zc = around.z * invC;

        var xxc = around.x * xc;
        var xyc = around.x * yc;
        var xzc = around.x * zc;

        var yyc = around.y * yc;
        var yzc = around.y * zc;

        var zzc = around.z * zc;

        // The same variables are reused for the sine terms that form the skew part.
        xc = around.x * s;
        yc = around.y * s;
        zc = around.z * s;

        var vx = (xxc + c) * this.x + (xyc - zc) * this.y + (xzc + yc) * this.z;
        var vy = (xyc + zc) * this.x + (yyc + c) * this.y + (yzc - xc) * this.z;
        var vz = (xzc - yc) * this.x + (yzc + xc) * this.y + (zzc + c) * this.z;

        return new Vector3F(vx, vy, vz);
    }
}
