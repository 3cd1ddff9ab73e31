/// <summary>
/// Blends two colors linearly: t of 1 gives RGB1, and t of 0 or below gives RGB2.
/// </summary>
public class InterpolatorRGB : Interpolator
{
	protected override object Compute(float t)
	{
		return t <= 0.0f ? RGB2 : ((RGB2.ToV3F() + (RGB1.ToV3F() - RGB2.ToV3F()) * t).ToRGBColor());
	}

	public RGBColor RGB1 { get; set; } = RGBColor.Black;
	public RGBColor RGB2 { get; set; } = RGBColor.Black;
}
