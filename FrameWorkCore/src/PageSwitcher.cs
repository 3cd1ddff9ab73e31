/// <summary>
/// Runs a two-page transition with two interpolators. Setting _Run checks that all four references
/// are set and that a subclass accepts the interpolator types. It then points interpolator 1 at the
/// outgoing page and interpolator 2 at the incoming page, resets both pages to visible, opaque and
/// unshifted, and lets the subclass set the animated property and endpoints. Finally it starts both
/// interpolators and locks input for the expected duration. While running, each loop waits until
/// both interpolators' T reaches zero, then hides and re-enables the outgoing page.
/// CheckInterpolatorsType returns false in this class, so only a subclass can run.
/// </summary>
public class PageSwitcher : BaseElement
{
	private bool mPageSwitcherRunning = false;
	protected Page mPage1;
	protected Page mPage2;
	protected Interpolator mInterpolator1;
	protected Interpolator mInterpolator2;
	protected float mSwitchTime = 1.0f;
	/// <summary>
	/// -1 means no delay. The delay setters turn any value that is not positive into -1.
	/// </summary>
	protected float mDelayInPhase = -1.0f;
	protected float mDelayOutPhase = -1.0f;
	protected float mExp = 1.0f;

	protected PageSwitcher() : base() {}

	protected override bool CanLoop { get { return mPageSwitcherRunning; } }
	
	public Ref Page1Id
	{
		get { return new Ref(mPage1); }
		set
		{
			// Replacing the outgoing page mid-run ends the current switch first, which hides the
			// old outgoing page.
			if(mPageSwitcherRunning)
			{
				PageSwitchFinished();
				Logger.Get.ObjectWarning("Force-stopping running page switcher.", Id, Name);
			}
			ElementRef(ref mPage1, value);
		}
	}
	public Ref Page2Id { get { return new Ref(mPage2); } set { ElementRef(ref mPage2, value); } }
	public Ref Intp1Id { get { return new Ref(mInterpolator1); } set { ElementRef(ref mInterpolator1, value); } }
	public Ref Intp2Id { get { return new Ref(mInterpolator2); } set { ElementRef(ref mInterpolator2, value); } }
	/// <summary>
	/// Values that are not positive are ignored and the previous value is kept; the same holds for
	/// Exp.
	/// </summary>
	public float SwitchTime { get { return mSwitchTime; } set { mSwitchTime = value > 0.0f ? value : mSwitchTime; } }
	public float DelayOutPhase { get { return mDelayOutPhase; } set { mDelayOutPhase = value > 0.0f ? value : (-1.0f); } }
	public float DelayInPhase { get { return mDelayInPhase; } set { mDelayInPhase = value > 0.0f ? value : (-1.0f); } }
	public float Exp { get { return mExp; } set { mExp = value > 0.0f ? value : mExp; } }
	public bool _Run
	{
		// Write-only trigger: reading always gives false, and writing false does nothing.
		get { return false; }
		set
		{
			if(value)
			{
				if(mInterpolator1 == null || mInterpolator2 == null || mPage1 == null || mPage2 == null)
				{
					Logger.Get.ObjectError("Attempt to run page switcher which does not have mandatory value set", Id, Name);
					return;
				}
				if(!CheckInterpolatorsType())
				{
					Logger.Get.ObjectError("Wrong type of interpolator set for this page switcher", Id, Name);
					return;
				}
				mInterpolator1.ObjId = new Ref(mPage1);
				mInterpolator2.ObjId = new Ref(mPage2);
				mInterpolator1.Time = mSwitchTime;
				mInterpolator2.Time = mSwitchTime;
				mInterpolator1.Delay = mDelayOutPhase;
				mInterpolator2.Delay = mDelayInPhase;
				mInterpolator1.FrameDelay = 1;
				mInterpolator2.FrameDelay = 1;
				mInterpolator1.Exp = mExp;
				mInterpolator2.Exp = mExp;
				mPage1.Visible = true;
				mPage2.Visible = true;
				mPage1.Alpha = 1.0f;
				mPage2.Alpha = 1.0f;
				mPage1.RenderOffX = 0.0f;
				mPage1.RenderOffY = 0.0f;
				mPage2.RenderOffX = 0.0f;
				mPage2.RenderOffY = 0.0f;
				DoPageSwitcherTypeSpecificPreparationBeforeRunning();
				mInterpolator1._Run = true;
				mInterpolator2._Run = true;
				mPageSwitcherRunning = true;
				float switcherTime = mSwitchTime;
				// Adds the larger delay. Example: SwitchTime 1 with DelayOut 0.5 and DelayIn -1
				// gives 1.5. With DelayOut 0.5 and DelayIn 0.8, DelayIn is used and gives 1.8.
				if(mDelayOutPhase > 0.0f && mDelayOutPhase > mDelayInPhase)
				{
					switcherTime += mDelayOutPhase;
				}
				else if(mDelayInPhase > 0.0f)
				{
					switcherTime += mDelayInPhase;
				}
				// Input stays locked 20% longer than the switch, e.g. 1.5 s becomes 1.8 s.
				GameUtils.Get.LockInputFor = switcherTime * 1.2f;
				// The outgoing page ignores input while the switch runs; PageSwitchFinished
				// enables it again.
				mPage1.Disabled = true;
			}
		}
	}

	public void Switch(string fromPage, string toPage)
	{
		// Pages are looked up by name and handed over as id references, so Page1Id's force-stop
		// applies to Switch as well.
		Page1Id = new Ref(Core.Get.GetElement<Page>(fromPage).Id);
		Page2Id = new Ref(Core.Get.GetElement<Page>(toPage).Id);
		_Run = true;
	}

	protected override void DoLoop()
	{
		if(mInterpolator1 != null && mInterpolator2 != null)
		{
			// T at or below zero on both interpolators is taken to mean that both have finished.
			if(mInterpolator1.T <= 0.0f && mInterpolator2.T <= 0.0f)
			{
				PageSwitchFinished();
				Logger.Get.ObjectVerbose("Page switch finished", Id, Name);
			}
		}
		else
		{
			Logger.Get.ObjectError("Interpolator null-ified on running page switcher !", Id, Name);
		}
	}

	protected virtual bool CheckInterpolatorsType() { return false; }
	protected virtual void DoPageSwitcherTypeSpecificPreparationBeforeRunning() {}

	private void PageSwitchFinished()
	{
		mPage1.Visible = false;
		mPage1.Disabled = false;
		mPageSwitcherRunning = false;
	}
}
