/*
 * Drives one property of another element from a start value to an end value over Time seconds
 * through Reflection. T counts down from Time, so t = T/Time runs from 1 to 0, and each subclass's
 * Compute returns the start value at 1 and the end value at 0. Delay and FrameDelay hold the
 * countdown back, and a stop event fires when it ends.
 */
using System;
using System.Reflection;


public class Interpolator : BaseElement
{
	private BaseElement mObj;
	private PropertyHandler mPropHandler = new PropertyHandler(null);
	private string mProperty = string.Empty;
	private float mDelayLeft = -1;
	private int mFrameDelayLeft;
	private int mFrameDelay;
	private float mExp = 1.0f;
	public float T { get; set; } = -1;
	public float Time { get; set; } = -1;
	public float Delay { get; set; } = -1;
	public string StopEvent { get; set; } = string.Empty;

	public Ref ObjId
	{
		get => new Ref(mObj);
		set { ElementRef(ref mObj, value); UpdatePropHandler(); }
	}

	public string Property
	{
		get => mProperty;
		set { mProperty = value; UpdatePropHandler(); }
	}

	public int FrameDelay
	{
		get => mFrameDelay;
		set { mFrameDelay = value >= 0 ? value : 0; }
	}

	public float Exp
	{
		get => mExp;
		set { mExp = value > 0.0f ? value : mExp; }
	}

	public bool _Run
	{
		get => false;
		set
		{
			if(value)
			{
				// Restarts the countdown and delays and immediately applies Compute(1), the start
				// value.
				T = Time;
				mDelayLeft = Delay;
				mFrameDelayLeft = mFrameDelay;
				if(CanLoop) Reflection.SetPropertyValue(mObj, mPropHandler, Compute(1));
			}
		}
	}

	public BaseElement InterpolatedObject { get => mObj; }
	public bool IsInterpolating { get => CanLoop; }
	protected override bool CanLoop { get => (Time > 0.0f && T >= 0.0f && mObj != null && mPropHandler.IsValid()); }
	protected Interpolator() { }
	protected override void DoLoop()
	{
		float deltaT = SystemTime.Delta;

		if(mDelayLeft >= 0.0f)
		{
			mDelayLeft -= deltaT;
			if(mDelayLeft < 0.0f)
			{
				// Time that overshoots the delay carries into the countdown: a 0.1 s delay with a
				// 0.16 s frame leaves 0.06 s to subtract.
				deltaT = -mDelayLeft;
				mDelayLeft = -1;
			}
		}

		if(mDelayLeft < 0.0f) 
		{
			if(--mFrameDelayLeft < 0)
			{
				T = (T > deltaT) ? T - deltaT : -1;
				// Exp reshapes the curve: with Exp 2, halfway through the time t is 0.5 and
				// becomes 0.25.
				float tt = T <= 0 ? 0 : T / Time;
				tt = (mExp == 1.0f) ? tt : (float)Math.Pow(tt, mExp);
				Reflection.SetPropertyValue(mObj, mPropHandler, Compute(tt));
				if(T <= 0 && StopEvent.Length > 0)
				{
					// A public parameterless method of that name on the target is called if one
					// exists; otherwise the name is raised as a global event.
					MethodInfo m = mObj.GetType().GetMethod(StopEvent, new Type[] { });
					if(m != null)
						m.Invoke(mObj, new object[] { });
					else
						EventHandler.Get.Event(StopEvent, this);
				}
			}
		}
	}
	protected virtual object Compute(float t) { return null; }

	private void UpdatePropHandler()
	{
		mPropHandler = Reflection.GetProperty(mObj, mProperty);
	}
}

public class InterpolatorInt : Interpolator
{
	public int Int1 { get; set; }
	public int Int2 { get; set; }
	/// <summary>
	/// Int1 0, Int2 10 and t 0.25 give 10 + 0.25 × -10 = 7.5, truncated to 7.
	/// </summary>
	protected override object Compute(float t) { return (t <= 0.0f) ? Int2 : (int)(Int2+t*(Int1-Int2)); }
}

public class InterpolatorFloat : Interpolator
{
	public float Float1 { get; set; }
	public float Float2 { get; set; }
	protected override object Compute(float t) { return (t <= 0.0f) ? Float2 : Float2+t*(Float1-Float2); }
}

public class InterpolatorV2F : Interpolator
{
	public Vector2F V2F1 { get; set; } = Vector2F.Zero;
	public Vector2F V2F2 { get; set; } = Vector2F.Zero;
	protected override object Compute(float t) { return (t <= 0.0f) ? V2F2 : V2F2+t*(V2F1-V2F2); }
}
