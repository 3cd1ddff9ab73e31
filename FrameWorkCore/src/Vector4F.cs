/// <summary>
/// A four-float value with a componentwise linear blend.
/// </summary>
public struct Vector4F
{
    // ------------------------------
    // Data
    // ------------------------------

    public float x;
    public float y;
    public float z;
    public float w;

    // ------------------------------
    // Contructors
    // ------------------------------

    public Vector4F(float _x, float _y, float _z, float _w) { x = _x; y = _y; z = _z; w = _w; }

    // ------------------------------
    // Interface
    // ------------------------------

    public static Vector4F Lerp(Vector4F v1, Vector4F v2, float f)
    {
        // f is not clamped: f=0 gives v1, f=1 gives v2, and x values of 2 and 6 at f=0.25 give
        // 2*0.75 + 6*0.25 = 3.
        var invF = 1 - f;
        return new Vector4F(
            v1.x * invF + v2.x * f,
            v1.y * invF + v2.y * f,
            v1.z * invF + v2.z * f,
            v1.w * invF + v2.w * f
            );
    }
}
