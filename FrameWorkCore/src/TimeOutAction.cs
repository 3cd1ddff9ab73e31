/*
 * Fires the named event once after a countdown. _Run loads T from TimeOut, and each loop subtracts
 * the frame delta; when T reaches zero it resets to -1 and the event fires. _InstantRun fires the
 * event at once.
 */
using System;

public class TimeOutAction : BaseElement
{
	public float T { get; set; } = -1.0f;
	public float TimeOut { get; set; } = -1.0f;
	public string EventName { get; set; } = String.Empty;

	public bool _Run
	{
		get { return false; }
		set { T = value ? TimeOut : T; }
	}
	public bool _InstantRun
	{
		get { return false; }
		set { EventHandler.Get.Event(EventName, this); }
	}

	/// <summary>
	/// With T or TimeOut negative the countdown is idle, so the default of -1 keeps it stopped
	/// until _Run.
	/// </summary>
	protected override bool CanLoop { get { return T >= 0.0f && TimeOut >= 0.0f; } }

	protected override void DoLoop()
	{
		T -= SystemTime.Delta;
		if(T <= 0.0f)
		{
			T = -1.0f;
			EventHandler.Get.Event(EventName, this);
		}
	}
}
