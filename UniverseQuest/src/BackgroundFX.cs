
/// <summary>
/// Draws the rect unclipped at runtime, clipped otherwise, then re-enables canvas scissoring.
/// </summary>
public class BackgroundFX : GuiRotatedFilledRect {
	protected override void DoRender() {
		Canvas.Get.SetCanvasScissoring(!Core.Get.IsRuntime);
		base.DoRender();
		Canvas.Get.SetCanvasScissoring(true);
	}
}
