/// <summary>
/// Cross-fades a tile to a new texture and color. On _Run it clones the tile into a temporary back
/// copy in the tile's process, switches the real tile to the destination look at alpha 0, and
/// starts two float interpolators: one fades the tile in, the other fades the copy out. A watcher
/// element added with them checks both interpolators and, once both are done, removes the copy, the
/// two interpolators and itself. Each run adds a new set of these temporary elements.
/// </summary>
public class TileSwitcher : BaseElement
{
	private float mDestAlpha = 1.0f;
	private TextureResource mDestTexture;
	private GuiFilledRect mTile;

	public Ref TileId { get { return new Ref(mTile); } set { ElementRef(ref mTile, value); } }
	public Ref DestTextureId { get { return new Ref(mDestTexture); } set { ResourceRef(ref mDestTexture, value); } }
	/// <summary>
	/// Values above 1 clamp to 1, and values below 0 become -1. A value of -1 makes the fade-in
	/// target the tile's original alpha.
	/// </summary>
	public float DestAlpha { get { return mDestAlpha; } set { mDestAlpha = value > 1.0f ? 1.0f : (value < 0.0f ? -1.0f : value); } }
	public RGBColor DestColor { get; set; } = RGBColor.Black;
	public float SwitchTime { get; set; } = 1.0f;
	public float DelaySwitcher { get; set; } = -1.0f;
	public bool _Run
	{
		// Write-only trigger: reading always gives false, and writing false does nothing.
		get { return false; }
		set
		{
			if(value)
			{
				if(mTile == null)
				{
					Logger.Get.ObjectError("Attempt to run tile switcher which does not refer to any tile", Id, Name);
					return;
				}
				if((mTile.Alpha < 0.1f) || (!mTile.Visible))
				{
					Logger.Get.ObjectWarning("Switching invisible or barely visible tile", Id, Name);
				}
				GuiFilledRect tileBack = new GuiFilledRect();
				// The copy keeps the old texture, color and alpha, so it shows the old look while
				// the real tile starts invisible.
				BaseObject.Clone(mTile, tileBack);
				tileBack.Name = "tileSwitcherTmpTileBack";
				mTile.Process.AddElement(tileBack);
				mTile.Alpha = 0.0f;
				mTile.TextureId = DestTextureId;
				mTile.Color = DestColor;
				InterpolatorFloat intpAlphaIn = new InterpolatorFloat();
				intpAlphaIn.Name = "tileSwitcherTmpIntpAlphaIn";
				intpAlphaIn.ObjId = new Ref(mTile);
				intpAlphaIn.Property = "Alpha";
				intpAlphaIn.Float1 = 0.0f;
				// Example: with DestAlpha -1 and an original alpha of 0.8, the tile fades from 0
				// to 0.8 while the copy fades from 0.8 to 0.
				intpAlphaIn.Float2 = mDestAlpha < 0.0f ? tileBack.Alpha : mDestAlpha;
				intpAlphaIn.Time = SwitchTime;
				intpAlphaIn.Delay = DelaySwitcher;
				intpAlphaIn._Run = true;
				Process.AddElement(intpAlphaIn);
				InterpolatorFloat intpAlphaOut = new InterpolatorFloat();
				intpAlphaOut.Name = "tileSwitcherTmpIntpAlphaOut";
				intpAlphaOut.ObjId = new Ref(tileBack);
				intpAlphaOut.Property = "Alpha";
				intpAlphaOut.Float1 = tileBack.Alpha;
				intpAlphaOut.Float2 = 0.0f;
				intpAlphaOut.Time = SwitchTime;
				intpAlphaOut.Delay = DelaySwitcher;
				intpAlphaOut._Run = true;
				Process.AddElement(intpAlphaOut);
				TileSwitcherWatcher watcher = new TileSwitcherWatcher(mTile, tileBack, intpAlphaIn, intpAlphaOut);
				Process.AddElement(watcher);
			}
		}
	}
}

internal class TileSwitcherWatcher : BaseElement
{
	private readonly InterpolatorFloat mIntpAlphaIn;
	private readonly InterpolatorFloat mIntpAlphaOut;
	private readonly GuiFilledRect mTileFront;
	private readonly GuiFilledRect mTileBack;

	protected override bool CanLoop
	{
		// The loop condition holds only once both interpolators' T is at or below zero, which is
		// when the cleanup below runs.
		get { return mIntpAlphaIn.T <= 0.0f && mIntpAlphaOut.T <= 0.0f; }
	}

	internal TileSwitcherWatcher(GuiFilledRect tileFront, GuiFilledRect tileBack, InterpolatorFloat alphaIn, InterpolatorFloat alphaOut) : base()
	{
		mIntpAlphaIn = alphaIn;
		mIntpAlphaOut = alphaOut;
		mTileFront = tileFront;
		mTileBack = tileBack;
	}

	protected override void DoLoop()
	{
		// The copy is removed from the tile's process, where it was added; the interpolators and
		// the watcher are removed from this element's process.
		mTileBack.Process.RemoveElement(mTileBack);
		Process.RemoveElement(mIntpAlphaIn);
		Process.RemoveElement(mIntpAlphaOut);
		Process.RemoveElement(this);
	}
}
