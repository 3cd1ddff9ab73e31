/// <summary>
/// Two-component integer vector. ToV2F widens each part to float, which is exact for magnitudes up
/// to 2^24 and may round beyond that.
/// </summary>
public struct Vector2I
{
    // ------------------------------
    // Data
    // ------------------------------

    public static readonly Vector2I Zero = new Vector2I(0, 0);

    public int x;
    public int y;

    // ------------------------------
    // Contructors
    // ------------------------------

    public Vector2I(int _x, int _y) { x = _x; y = _y; }

    // ------------------------------
    // Interface
    // ------------------------------

    public Vector2F ToV2F()
    {
        return new Vector2F(x, y);
    }
}
