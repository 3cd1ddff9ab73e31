/*
 * Holds one frame of pointer and keyboard state and derives higher-level gestures from it. Each
 * frame Advance clears the one-frame flags, lets a platform subclass report raw events through
 * FireEvents and the Register methods, then PostProcess turns press, hold and release into click,
 * swipe, back-button and lock state. Callers read results through properties that all return false
 * once a consumer has set MouseOrTouchProcessed or KeyboardProcessed. Those setters only OR values
 * in, so a flag set during a frame stays set until the next CleanUp.
 */
using System;

public class Input {

	protected static Input sInstance;
	public static Input Get { get { return sInstance; } }

	/// <summary>
	/// Total drag path length below which a release counts as a click.
	/// </summary>
	private const float CLICK_DISTANCE_THRESHOLD = 16;
	private const float SWIPE_TIME_THRESHOLD = 0.5f;
	/// <summary>
	/// A swipe needs a drag path longer than this and a release within SWIPE_TIME_THRESHOLD of the
	/// press; paths from 16 to 120 produce neither a click nor a swipe.
	/// </summary>
	private const float SWIPE_DISTANCE_THRESHOLD = 120;

	private bool mMouseOrTouchProcessed;
	private bool mKeyboardProcessed;

	protected bool mBackButton;
	private bool mHold;
	private bool mClick;
	private bool mPress;
	private bool mRelease;
	private bool mRightHold;
	private bool mRightClick;
	private bool mRightPress;
	private bool mRightRelease;
	private bool mTopSwipe;
	private bool mLeftSwipe;
	private bool mRightSwipe;
	private bool mBottomSwipe;
	private Vector2F mDragLastCursorPos = Vector2F.Zero;
	private Vector2F mRightDragLastCursorPos = Vector2F.Zero;
	private float mDragDistance;
	private float mRightDragDistance;
	private Vector2F mSwipeInitialPos = Vector2F.Zero;
	private float mSwipeInitialTime;
	/// <summary>
	/// Index per InputKey, holding 1 or 0. Hold persists across frames, while Press and Release are
	/// cleared each CleanUp.
	/// </summary>
	private readonly byte[] mKeyHold = new byte[(int)InputKey._KeyCount];
	private readonly byte[] mKeyPress = new byte[(int)InputKey._KeyCount];
	private readonly byte[] mKeyRelease = new byte[(int)InputKey._KeyCount];

	/// <summary>
	/// Remaining lock time; -1 means unlocked.
	/// </summary>
	private float mLockTimeOut = -1;

	public Vector2F CursorPos { get; internal set; } = Vector2F.Zero;
	public Vector2F MouseMove { get; internal set; } = Vector2F.Zero;

	public bool MouseOrTouchProcessed {
		get { return mMouseOrTouchProcessed; }
		// Assigning false has no effect, so consumption can only be cleared by CleanUp.
		set {mMouseOrTouchProcessed |= value;}
	}

	public bool KeyboardProcessed {
		get { return mKeyboardProcessed; }
		set { mKeyboardProcessed |= value; }
	}

	public bool WasBackButton { get { return !mMouseOrTouchProcessed && mBackButton;  } }
	public bool IsHold { get { return !mMouseOrTouchProcessed && mHold;  } }
	public bool WasClick { get { return !mMouseOrTouchProcessed && mClick;  } }
	public bool WasPress { get { return !mMouseOrTouchProcessed && mPress;  } }
	public bool WasRelease { get { return !mMouseOrTouchProcessed && mRelease;  } }

	public bool IsRightHold { get { return !mMouseOrTouchProcessed && mRightHold; } }
	public bool IsRightClick { get { return !mMouseOrTouchProcessed && mRightClick; } }
	public bool WasRightPress { get { return !mMouseOrTouchProcessed && mRightPress; } }
	public bool WasRightRelease { get { return !mMouseOrTouchProcessed && mRightRelease; } }

	public bool WasTopSwipe { get { return !mMouseOrTouchProcessed && mTopSwipe; } }
	public bool WasLeftSwipe { get { return !mMouseOrTouchProcessed && mLeftSwipe; } }
	public bool WasRightSwipe { get { return !mMouseOrTouchProcessed && mRightSwipe; } }
	public bool WasBottomSwipe { get { return !mMouseOrTouchProcessed && mBottomSwipe; } }
	public bool WasSwipe { get { return WasTopSwipe || WasLeftSwipe || WasRightSwipe || WasBottomSwipe; } }

	public bool ShiftModifier { get { return !mKeyboardProcessed && mKeyHold[(int)InputKey.Shift] == 1; } }
	public bool CtrlModifier { get { return !mKeyboardProcessed && mKeyHold[(int)InputKey.Ctrl] == 1; } }
	public virtual bool CapsLock { get { return false; } }

	public void LockInputFor(float time) {
		// Takes the larger value, so a shorter request never cuts short a longer pending lock;
		// locking for 2 and then 0.5 still leaves 2.
		mLockTimeOut = Math.Max(time, mLockTimeOut);
	}

	public InputKey GetFirstPressedKey() {
		if(!mKeyboardProcessed)
			for(InputKey i = InputKey.A; i < InputKey._KeyCount; ++i)
				if(mKeyPress[(int)i] == 1)
					return i;
		return InputKey.None;
	}

	public bool IsKeyHold(InputKey key) { return !mKeyboardProcessed && mKeyHold[(int)key] != 0; }
	public bool WasKeyPress(InputKey key) { return !mKeyboardProcessed && mKeyPress[(int)key] != 0; }
	public bool WasKeyRelease(InputKey key) { return !mKeyboardProcessed && mKeyRelease[(int)key] != 0; }

	/// <summary>
	/// The order matters: one-frame flags must be cleared before new events are fired, and gestures
	/// are derived only after all events for the frame are in.
	/// </summary>
	internal void Advance() {
		CleanUp();
		FireEvents();
		PostProcess();
	}

	private void CleanUp() {
		// mHold and mRightHold are not reset here, so a hold survives frames until a release is
		// registered.
		mMouseOrTouchProcessed = false;
		mKeyboardProcessed = false;

		mBackButton = false;
		mClick = false;
		mPress = false;
		mRelease = false;
		mRightClick = false;
		mRightPress = false;
		mRightRelease = false;
		mTopSwipe = false;
		mLeftSwipe = false;
		mRightSwipe = false;
		mBottomSwipe = false;
		Array.Clear(mKeyPress, 0, mKeyPress.Length);
		// Both arrays are sized by _KeyCount, so mKeyPress.Length also covers mKeyRelease.
		Array.Clear(mKeyRelease, 0, mKeyPress.Length);
		MouseMove = Vector2F.Zero;
	}

	protected virtual void FireEvents() {}

	/// <summary>
	/// A press clears any release seen earlier in the same frame, and a later release clears the
	/// press, so only the last event of a frame counts.
	/// </summary>
	protected void RegisterPress() {
		mHold = true;
		mPress = true;
		mRelease = false;
	}

	protected void RegisterRelease() {
		mHold = false;
		mPress = false;
		mRelease = true;
	}

	protected void RegisterRightPress() {
		mRightHold = true;
		mRightPress = true;
		mRightRelease = false;
	}

	protected void RegisterRightRelease() {
		mRightHold = false;
		mRightPress = false;
		mRightRelease = true;
	}

	protected void RegisterKeyPress(InputKey key) {
		mKeyHold[(int)key] = 1;
		mKeyPress[(int)key] = 1;
		mKeyRelease[(int)key] = 0;
	}

	protected void RegisterKeyRelease(InputKey key) {
		mKeyHold[(int)key] = 0;
		mKeyPress[(int)key] = 0;
		mKeyRelease[(int)key] = 1;
	}

	private void PostProcess() {

		//Platform independent button behaviour generated from raw button behaviour
		if(mRightPress || mKeyPress[(int)InputKey.Backspace] == 1) mBackButton = true;

		//Press -> Drag -> Release handling
		if(mPress) {
			// On press, the drag path and swipe start point and time are reset.
			mDragDistance = 0;
			mDragLastCursorPos = CursorPos;
			mSwipeInitialPos = CursorPos;
			mSwipeInitialTime = SystemTime.Time;
		} else if(mHold) {
			// This adds path length, not net displacement, so moving 10 right and then 10 back
			// counts as 20.
			mDragDistance += (CursorPos - mDragLastCursorPos).Length;
			mDragLastCursorPos = CursorPos;
		} else if(mRelease) {
			// On the release frame the hold branch is skipped, so cursor movement in that last
			// frame is not added to the distance.
			if(mDragDistance < CLICK_DISTANCE_THRESHOLD) {
				mClick = true;
			} else if(mDragDistance > SWIPE_DISTANCE_THRESHOLD) {
				if((SystemTime.Time - mSwipeInitialTime) < SWIPE_TIME_THRESHOLD) {
					Vector2F d = CursorPos - mSwipeInitialPos;
					// The dominant axis of the net press-to-release displacement picks the
					// direction; if |x| equals |y| it counts as vertical, and a negative y gives a
					// top swipe.
					if(Math.Abs(d.x) > Math.Abs(d.y)) {
						if(d.x < 0) { mLeftSwipe = true; }
						else { mRightSwipe = true; }
					} else {
						if(d.y < 0) { mTopSwipe = true; }
						else { mBottomSwipe = true; }
					}
				}
			}
		}

		//Right Press -> Right Drag -> Right Release handling
		if(mRightPress) {
			mRightDragDistance = 0;
			mRightDragLastCursorPos = CursorPos;
		} else if(mRightHold) {
			mRightDragDistance += (CursorPos - mRightDragLastCursorPos).Length;
			mRightDragLastCursorPos = CursorPos;
		} else if(mRightRelease && (mRightDragDistance < CLICK_DISTANCE_THRESHOLD))
			mRightClick = true;

		//Lock input handling
		mLockTimeOut = (mLockTimeOut >= SystemTime.Delta) ? mLockTimeOut - SystemTime.Delta : -1;
		if(mLockTimeOut >= 0) {
			// While locked, every gesture and key query reads false.
			mMouseOrTouchProcessed = true;
			mKeyboardProcessed = true;
		}
	}
}
