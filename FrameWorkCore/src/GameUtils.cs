/*
 * Singleton helper process, reached through Get once Init has run, that starts timed events,
 * property interpolations and a yes/no dialog by reusing pooled child elements. Callers set the
 * parameter properties and then assign one of the underscore-prefixed triggers, which passes those
 * parameters to the matching method. Interpolations and timers come from GetFreeElement, which
 * reuses an idle element of the requested type or creates a new numbered one. The dialog page,
 * text and buttons are built on first use and only rewired on later calls.
 */
using System;
using System.Reflection;


public class GameUtils : BaseProcess
{
	private string mStopEventName = string.Empty;
	public static GameUtils Get { get; private set; }
	public string EventName { get; set; } = string.Empty;
	public string ObjectName { get; set; } = string.Empty;
	public string PropertyName { get; set; } = string.Empty;
	public float Time { get; set; } = -1.0f;
	public float Delay { get; set; } = 0.0f;
	public float Exp { get; set; } = 1.0f;
	public int IntFrom { get; set; }
	public int IntTo { get; set; }
	public float FloatFrom { get; set; }
	public float FloatTo { get; set; }
	public Vector2F V2FFrom { get; set; } = Vector2F.Zero;
	public Vector2F V2FTo { get; set; } = Vector2F.Zero;
	public RGBColor RGBFrom { get; set; } = RGBColor.Black;
	public RGBColor RGBTo { get; set; } = RGBColor.Black;
	/// <summary>
	/// The literal text "null" is treated like a null value and stored as empty.
	/// </summary>
	public string StopEventName { get => mStopEventName; set { mStopEventName = (value == null || value.Equals("null")) ? string.Empty : value; } }

	/// <summary>
	/// Assigning passes the value to Input.LockInputFor; reads give -1.
	/// </summary>
	public float LockInputFor
	{
		get => -1;
		set { Input.Get.LockInputFor(value); }
	}

	private PageSwitcherPos mDialogPageSwitcher = null;
	private GuiButton mDialogButtonTemplate = null;
	private Page mDialogPage = null;
	private GuiText mDialogText = null;
	private GuiButton mDialogYesButton = null;
	private GuiButton mDialogNoButton = null;
	/// <summary>
	/// Both dialog references must be set for ShowYesNoDialog to do anything; ElementRef keeps the
	/// holder lists in step.
	/// </summary>
	public Ref DlgPgSwitcher
	{ 
		get => new Ref(mDialogPageSwitcher);
		set => ElementRef(ref mDialogPageSwitcher, value);
	}
	public Ref DlgBtnTemplate
	{
		get => new Ref(mDialogButtonTemplate);
		set => ElementRef(ref mDialogButtonTemplate, value);
	}

	/// <summary>
	/// Forwards any non-empty string to NetServices TMLog; reads give an empty string.
	/// </summary>
	public string _TMLog
	{
		get { return ""; }
		set { if(value != null && value != string.Empty) NetServices.Get.TMLog(value); }
	}
	/// <summary>
	/// Runs on any assignment, even false, unlike the _Reload trigger of BaseProcess.
	/// </summary>
	public bool _ScheduleEvent
	{
		get => false;
		set { ScheduleEvent(EventName, Time); }
	}
	/// <summary>
	/// Looks the target up by ObjectName through Core and passes all the parameter properties,
	/// including the stored stop event name.
	/// </summary>
	public bool _InterpI
	{
		get => false;
		set { InterpI(Core.Get.GetElement(ObjectName), PropertyName, IntFrom, IntTo, Delay, Time, Exp, mStopEventName); }
	}
	public bool _InterpF
	{
		get => false;
		set { InterpF(Core.Get.GetElement(ObjectName), PropertyName, FloatFrom, FloatTo, Delay, Time, Exp, mStopEventName); }
	}
	public bool _InterpV2F
	{
		get => false;
		set { InterpV2F(Core.Get.GetElement(ObjectName), PropertyName, V2FFrom, V2FTo, Delay, Time, Exp, mStopEventName); }
	}
	public bool _InterpRGB
	{
		get => false;
		set { InterpRGB(Core.Get.GetElement(ObjectName), PropertyName, RGBFrom, RGBTo, Delay, Time, Exp, mStopEventName); }
	}

	protected internal override void Init()
	{
		// Sets the singleton; Get stays null until this process has been initialised.
		Get = this;
		base.Init();
	}

	/// <summary>
	/// Reuses or creates a TimeOutAction, then starts it with the event name and timeout.
	/// </summary>
	public void ScheduleEvent(string eventName, float time)
	{
		TimeOutAction e = GetFreeElement<TimeOutAction>("gameUtilsTimer");
		e.EventName = eventName;
		e.TimeOut = time;
		e._Run = true;
	}
	/// <summary>
	/// Short overloads use exponent 1 and no stop event.
	/// </summary>
	public void InterpI(BaseElement el, string propName, int from, int to, float delay, float time) { InterpI(el, propName, from, to, delay, time, 1.0f, null); }
	public void InterpI(BaseElement el, string propName, int from, int to, float delay, float time, float exp, string stopEvent)
	{
		InterpolatorInt intp = GetFreeElement<InterpolatorInt>("gameUtilsIntInterpolator");
		intp.Int1 = from;
		intp.Int2 = to;
		RunInterpolation(intp, el, propName, delay, time, exp, stopEvent);
	}
	public void InterpF(string objName, string propName, float from, float to, float delay, float time) { InterpF(Core.Get.GetElement(objName), propName, from, to, delay, time, 1.0f, null); }
	public void InterpF(BaseElement el, string propName, float from, float to, float delay, float time) { InterpF(el, propName, from, to, delay, time, 1.0f, null); }
	public void InterpF(BaseElement el, string propName, float from, float to, float delay, float time, float exp, string stopEvent)
	{
		InterpolatorFloat intp = GetFreeElement<InterpolatorFloat>("gameUtilsFloatInterpolator");
		intp.Float1 = from;
		intp.Float2 = to;
		RunInterpolation(intp, el, propName, delay, time, exp, stopEvent);
	}
	public void InterpV2F(string objName, string propName, Vector2F from, Vector2F to, float delay, float time) { InterpV2F(Core.Get.GetElement(objName), propName, from, to, delay, time, 1.0f, null); }
	public void InterpV2F(BaseElement el, string propName, Vector2F from, Vector2F to, float delay, float time) { InterpV2F(el, propName, from, to, delay, time, 1.0f, null); }
	public void InterpV2F(BaseElement el, string propName, Vector2F from, Vector2F to, float delay, float time, float exp, string stopEvent)
	{
		InterpolatorV2F intp = GetFreeElement<InterpolatorV2F>("gameUtilsV2FInterpolator");
		intp.V2F1 = from;
		intp.V2F2 = to;
		RunInterpolation(intp, el, propName, delay, time, exp, stopEvent);
	}
	public void InterpRGB(BaseElement el, string propName, RGBColor from, RGBColor to, float delay, float time) { InterpRGB(el, propName, from, to, delay, time, 1.0f, null); }
	public void InterpRGB(BaseElement el, string propName, RGBColor from, RGBColor to, float delay, float time, float exp, string stopEvent)
	{
		InterpolatorRGB intp = GetFreeElement<InterpolatorRGB>("gameUtilsColorInterpolator");
		intp.RGB1 = from;
		intp.RGB2 = to;
		RunInterpolation(intp, el, propName, delay, time, exp, stopEvent);
	}
	/// <summary>
	/// Returns silently until both dialog refs are set. addBkgRect only counts on the first call,
	/// when the page is built.
	/// </summary>
	public void ShowYesNoDialog(Page currentPage, string dialogText, Action<GuiButton> yesCbk, Action<GuiButton> noCbk, string yesEvent = null, string noEvent = null, bool addBkgRect = false)
	{
		if(mDialogPageSwitcher == null || mDialogButtonTemplate == null)
			return;

		// Reads mDialogPage, so it may run only after the page exists.
		GuiButton CreateAndAddDialogButton(bool yesButton)
		{
			// Buttons span the middle half of the width, with yes at 45% and no at 65% of the
			// height.
			GuiButton retVal = new GuiButton()
			{
				Name = yesButton ? "YesNoDialogYesButton" : "YesNoDialogNoButton",
				Color = this.mDialogButtonTemplate.Color,
				FontId = this.mDialogButtonTemplate.FontId,
				TextSize = this.mDialogButtonTemplate.TextSize,
				PageId = new Ref(this.mDialogPage.Id),
				Position = new Vector2F(0.25f*Core.CanvasW, (yesButton ? 0.45f : 0.65f)*Core.CanvasH),
				Size = new Vector2F(0.5f*Core.CanvasW, 0.1f*Core.CanvasH),
				Text = Loc.L(yesButton ? "lkYes" : "lkNo"),
				BackButton = yesButton ? 0 : 2
			};
			AddElement(retVal);
			return retVal;
		}
		
		// Built once and kept; later calls only replace the text, callbacks and events.
		if(mDialogPage == null)
		{
			mDialogPage = new Page() { Name = "YesNoDialogPage" };
			AddElement(mDialogPage);
			
			mDialogText = new GuiText()
			{
				Name = "YesNoDialogText",
				Color = this.mDialogButtonTemplate.Color,
				FontId = this.mDialogButtonTemplate.FontId,
				TextSize = 0.8f*this.mDialogButtonTemplate.TextSize,
				PageId = new Ref(this.mDialogPage.Id),
				Center = true,
				Position = new Vector2F(0.1f*Core.CanvasW, 0.1f*Core.CanvasH),
				Size = new Vector2F(0.8f*Core.CanvasW, 0.3f*Core.CanvasH)
			};
			AddElement(mDialogText);
			
			mDialogYesButton = CreateAndAddDialogButton(true);
			mDialogNoButton = CreateAndAddDialogButton(false);

			if(addBkgRect)
			{
				AddElement(new GuiFilledRect()
				{
					Name = "YesNoDialogBkgRect",
					PageId = new Ref(this.mDialogPage.Id),
					Color = RGBColor.Black,
					Alpha = 0.75f,
					Position = Vector2F.Zero,
					Size = Core.CanvasSize
				});
			}
		}

		mDialogText.Text = dialogText;
		mDialogText._Wrap = true;
		mDialogYesButton.ClickCallback = yesCbk;
		mDialogNoButton.ClickCallback = noCbk;
		mDialogYesButton.EventClick = (yesEvent != null) ? yesEvent : string.Empty;
		mDialogNoButton.EventClick = (noEvent != null) ? noEvent : string.Empty;
		// Animates from the current page to the dialog page; HideYesNoDialog runs the same
		// switcher in reverse.
		mDialogPageSwitcher.Page1Id = new Ref(currentPage.Id);
		mDialogPageSwitcher.Page2Id = new Ref(mDialogPage.Id);
		mDialogPageSwitcher.AnimationType = PageSwitcherPosAnimationType.RIGHT_TO_LEFT;
		mDialogPageSwitcher._Run = true;
	}
	/// <summary>
	/// Assumes an earlier ShowYesNoDialog has built mDialogPage.
	/// </summary>
	public void HideYesNoDialog(Page returnToPage)
	{
		mDialogPageSwitcher.Page1Id = new Ref(mDialogPage.Id);
		mDialogPageSwitcher.Page2Id = new Ref(returnToPage.Id);
		mDialogPageSwitcher.AnimationType = PageSwitcherPosAnimationType.LEFT_TO_RIGHT;
		mDialogPageSwitcher._Run = true;
	}

	/// <summary>
	/// ObjId and Property must be set before _Run, which starts only when the target and property
	/// resolve and then immediately applies the from value.
	/// </summary>
	private void RunInterpolation(Interpolator intp, BaseElement el, string propName, float delay, float time, float exp, string stopEventName)
	{
		intp.ObjId = new Ref(el);
		intp.Property = propName;
		intp.StopEvent = (stopEventName != null) ? stopEventName : string.Empty;
		intp.Delay = delay;
		intp.Time = time;
		intp.Exp = exp;
		intp._Run = true;
	}
	private T GetFreeElement<T>(string elNamePrefix) where T : BaseElement, new()
	{
		// Only Interpolator subclasses and TimeOutAction are pooled; any other type returns null.
		if(!typeof(T).GetTypeInfo().IsSubclassOf(typeof(Interpolator)) && typeof(T) != typeof(TimeOutAction))
			return default(T);
		T element = default(T);
		int elNameSuffix = 0;
		// Counts same-type elements with the prefix and takes the first idle one: an interpolator
		// that is not running, or a timer whose T is negative.
		foreach(BaseElement e in mElements)
			if(e is T && e.Name.StartsWith(elNamePrefix))
			{
				elNameSuffix++;
				if(((e is Interpolator) && (!(e as Interpolator).IsInterpolating)) || ((e is TimeOutAction) && ((e as TimeOutAction).T < 0.0f)))
				{
					element = e as T;
					break;
				}
			}
		// With two busy "gameUtilsFloatInterpolator" elements the count is 2, so the new one is
		// named "gameUtilsFloatInterpolator3".
		if(element == null)
		{
			element = new T();
			element.Name = elNamePrefix + (++elNameSuffix);
			AddElement(element);
		}
		return element;
	}
}
