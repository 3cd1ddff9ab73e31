/// <summary>
/// Slides the pages by animating a render offset. The outgoing page moves from 0 to one canvas
/// width or height off-screen. The incoming page starts that far away on the opposite side and
/// moves to 0. AnimationType picks the axis and direction; any other value leaves the property and
/// the far endpoints unset.
/// </summary>
public class PageSwitcherPos : PageSwitcher
{
	public PageSwitcherPosAnimationType AnimationType { get; set; }

	protected override bool CheckInterpolatorsType()
	{
		return mInterpolator1 is InterpolatorFloat && mInterpolator2 is InterpolatorFloat;
	}

	protected override void DoPageSwitcherTypeSpecificPreparationBeforeRunning()
	{
		InterpolatorFloat intp1 = (InterpolatorFloat) mInterpolator1;
		InterpolatorFloat intp2 = (InterpolatorFloat) mInterpolator2;
		intp1.Float1 = 0.0f;
		intp2.Float2 = 0.0f;
		switch(AnimationType)
		{
		case PageSwitcherPosAnimationType.RIGHT_TO_LEFT:
			// Example with canvas width 800: the incoming page starts at offset 800 and runs to 0,
			// while the outgoing page runs from 0 to -800.
			mPage2.RenderOffX = Core.CanvasW;
			intp1.Float2 = -Core.CanvasW;
			intp2.Float1 = Core.CanvasW;
			intp1.Property = "RenderOffX";
			intp2.Property = "RenderOffX";
			break;
		case PageSwitcherPosAnimationType.LEFT_TO_RIGHT:
			mPage2.RenderOffX = -Core.CanvasW;
			intp1.Float2 = Core.CanvasW;
			intp2.Float1 = -Core.CanvasW;
			intp1.Property = "RenderOffX";
			intp2.Property = "RenderOffX";
			break;
		case PageSwitcherPosAnimationType.DOWN_TO_UP:
			mPage2.RenderOffY = Core.CanvasH;
			intp1.Float2 = -Core.CanvasH;
			intp2.Float1 = Core.CanvasH;
			intp1.Property = "RenderOffY";
			intp2.Property = "RenderOffY";
			break;
		case PageSwitcherPosAnimationType.UP_TO_DOWN:
			mPage2.RenderOffY = -Core.CanvasH;
			intp1.Float2 = Core.CanvasH;
			intp2.Float1 = -Core.CanvasH;
			intp1.Property = "RenderOffY";
			intp2.Property = "RenderOffY";
			break;
		}
	}
}
