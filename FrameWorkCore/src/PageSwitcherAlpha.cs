/// <summary>
/// Cross-fades the two pages. Both float interpolators drive Alpha: the outgoing page goes from 1
/// to 0, and the incoming page, made transparent first, goes from 0 to 1.
/// </summary>
public class PageSwitcherAlpha : PageSwitcher
{
	protected override bool CheckInterpolatorsType()
	{
		return mInterpolator1 is InterpolatorFloat && mInterpolator2 is InterpolatorFloat;
	}

	protected override void DoPageSwitcherTypeSpecificPreparationBeforeRunning()
	{
		InterpolatorFloat intp1 = (InterpolatorFloat) mInterpolator1;
		InterpolatorFloat intp2 = (InterpolatorFloat) mInterpolator2;
		intp1.Property = "Alpha";
		intp2.Property = "Alpha";
		mPage2.Alpha = 0.0f;
		intp1.Float1 = 1.0f;
		intp1.Float2 = 0.0f;
		intp2.Float1 = 0.0f;
		intp2.Float2 = 1.0f;
	}
}
