/*
 * A 24-bit color whose channels are bytes, filled by clamping integer inputs to 0..255. It offers
 * named color constants, rounding linear blends, conversion to and from Vector3F, and packing into
 * a single int.
 */
using System;

public struct RGBColor
{
    public byte r;
    public byte g;
    public byte b;

    public static readonly RGBColor Black = new RGBColor(0, 0, 0);
    public static readonly RGBColor White = new RGBColor(255, 255, 255);

    public static readonly RGBColor Grey = new RGBColor(128, 128, 128);
    public static readonly RGBColor DarkGrey = new RGBColor(64, 64, 64);
    public static readonly RGBColor LightGrey = new RGBColor(192, 192, 192);

    public static readonly RGBColor Red = new RGBColor(255, 0, 0);
    public static readonly RGBColor Green = new RGBColor(0, 255, 0);
    public static readonly RGBColor Blue = new RGBColor(0, 0, 255);

    public static readonly RGBColor DarkRed = new RGBColor(128, 0, 0);
    public static readonly RGBColor DarkGreen = new RGBColor(0, 128, 0);
    public static readonly RGBColor DarkBlue = new RGBColor(0, 0, 128);

    public static readonly RGBColor LightRed = new RGBColor(255, 64, 64);
    public static readonly RGBColor LightGreen = new RGBColor(64, 255, 64);
    public static readonly RGBColor LightBlue = new RGBColor(64, 64, 255);

    public static readonly RGBColor Yellow = new RGBColor(255, 255, 0);
    public static readonly RGBColor Cyan = new RGBColor(0, 255, 255);
    public static readonly RGBColor Magenta = new RGBColor(255, 0, 255);

    public static readonly RGBColor Violet = new RGBColor(128, 0, 255);
    public static readonly RGBColor Pink = new RGBColor(255, 0, 128);
    public static readonly RGBColor Orange = new RGBColor(255, 128, 0);

    public static readonly RGBColor LawnGreen = new RGBColor(128, 255, 0);
    public static readonly RGBColor PastelGreen = new RGBColor(0, 255, 128);
    public static readonly RGBColor PastelBlue = new RGBColor(0, 128, 255);

    public RGBColor(int _r, int _g, int _b)
    {
        // Out-of-range input is clamped rather than wrapped: 300 becomes 255 and -5 becomes 0.
        r = (byte)(_r < 0 ? 0 : (_r > 255 ? 255 : _r));
        g = (byte)(_g < 0 ? 0 : (_g > 255 ? 255 : _g));
        b = (byte)(_b < 0 ? 0 : (_b > 255 ? 255 : _b));
    }

    /// <summary>
    /// The int cast truncates toward zero, so 12.9 becomes 12 before the clamp.
    /// </summary>
    public RGBColor(Vector3F v) : this((int)v.x, (int)v.y, (int)v.z)
    {
    }

    /// <summary>
    /// f=0 gives c1 and f=1 gives c2. An f outside that range extrapolates and then clamps.
    /// Blending r=0 with r=255 at f=0.5 gives 127.5, which Math.Round turns into 128.
    /// </summary>
    public static RGBColor Lerp(RGBColor c1, RGBColor c2, float f)
    {
        var invF = 1 - f;
        return new RGBColor((int)System.Math.Round(c1.r * invF + c2.r * f),
            (int)System.Math.Round(c1.g * invF + c2.g * f),
            (int)System.Math.Round(c1.b * invF + c2.b * f));
    }

    /// <summary>
    /// Components stay in the 0..255 range and are not scaled to 0..1.
    /// </summary>
    public Vector3F ToV3F()
    {
        return new Vector3F(r, g, b);
    }

    public int ToInt()
    {
        // Packs the channels as 0xRRGGBB with the top byte zero. Orange (255,128,0) gives 16711680
        // + 32768 = 16744448.
        return (r << 16) + (g << 8) + b;
    }
}
