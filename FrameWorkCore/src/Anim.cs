using System;

/*
 * Animation template. Use if you want to animate image position, rotation,
 * magnification or anything else very easy. It handles time for you.
 * But It only works for objects that can be treated like a number. ;)
 */
public class Anim<T>
{
    // ----------------------------------------
    // Properties
    // ----------------------------------------
    public bool Animating { get { return (mStartTime >= 0.0f); } }

    // ----------------------------------------
    // Interface
    // ----------------------------------------
    public void Setup(T from, T to, bool symmetric)
    {
        // Only stores the endpoints and the easing mode; the timing is left as it was, so a
        // running animation switches to the new range mid-flight.
        mFrom = from;
        mTo = to;
        mSymmetric = symmetric;
    }

    public void Run(float time, float delay, float exp)
    {
        // A negative start time is the "not animating" marker, so a start time that works out
        // below zero makes the animation read as stopped.
        mStartTime = SystemTime.Time + delay;
        mEndTime = mStartTime + time;
        mExp = exp;
    }
    
    /// <summary>
    /// Linear easing (exp 1) with no delay.
    /// </summary>
    public void Run(float time)
    {
        Run(time, 0, 1.0f);
    }

    public void SetupAndRun(T from, T to, float time, float delay, float exp, bool symmetric)
    {
        Setup(from, to, symmetric);
        Run(time, delay, exp);
    }

    public void SetupAndRun(T from, T to, float time)
    {
        SetupAndRun(from, to, time, 0.0f, 1.0f, false);
    }

    public void Stop()
    {
        // Any negative start time makes Animating false and GetT return 1, so Get yields the
        // target value.
        mStartTime = -1;
    }

    // ----------------------------------------
    // Private and Protected
    // ----------------------------------------
    bool mSymmetric;

    protected T mFrom;
    protected T mTo;

    /// <summary>
    /// Negative means idle; any value from zero up is the moment the transition begins.
    /// </summary>
    private float mStartTime = -1;
    private float mEndTime = -1;
    private float mExp = 1;

    protected Anim() { }

    // this returns a number between 0 and 1 that lets
    // us know on which point in the transition interval
    // we are on based on the current system time.
    protected float GetT()
    {
        // no animation going - we don't care
        if (mStartTime < 0) return 1.0f;

        // transition didn't start yet - we don't care
        if (SystemTime.Time <= mStartTime) return 0;

        // transition already over - we don't care
        if (SystemTime.Time >= mEndTime)
        {
            // stop animation
            mStartTime = -1;
            // Reaching the end clears the start time here, so Animating turns false the first time
            // GetT is called after the end.
            return 1;
        }

        // get normalized progress in the [0,1] range
        float t = (SystemTime.Time - mStartTime) / (mEndTime - mStartTime);

        // return non-symmetric

        if (!mSymmetric) return (float)System.Math.Pow(t, mExp);

        // return symmetric

        if (t <= 0.5f) return 0.5f * (float)System.Math.Pow(2f * t, mExp);

        // Symmetric easing mirrors the curve around the midpoint: with exp 2, t 0.25 gives 0.125
        // and t 0.75 gives 0.875.
        return 1.0f - 0.5f * (float)System.Math.Pow(2f * (1f - t), mExp);
    }
}
// This is a basic animation for floats.
public class FloatAnim : Anim<float>
{
    // Gets the current float value of the animation.
    public float Get()
    {
        // Only Get advances the clock check, so an animation that is never read keeps Animating
        // true after its end time.
        return mFrom + (mTo - mFrom) * GetT();
    }
}
// This is a basic animation for Vectors2F.
public class V2FAnim : Anim<Vector2F>
{
    // Gets the current Vector2F value of the animation.
    public Vector2F Get()
    {
        return mFrom + GetT() * (mTo - mFrom);
    }
}
// This is a basic animation for Vectors3F.
public class V3FAnim : Anim<Vector3F>
{
    // Gets the current Vector3F value of the animation.
    public Vector3F Get()
    {
        return mFrom + (mTo - mFrom) * GetT();
    }
}
