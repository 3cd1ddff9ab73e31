/*
 * Keeps a time-stamped list of values and drops those older than a fixed window. Sample appends a
 * value stamped with SystemTime.SysTime and then prunes. The derived samplers prune again before
 * they average or measure speed, so stale values drop out even when no new sample arrives.
 */
using System;
using System.Collections.Generic;

/*
 * Samples the objects of a given type, that are put into it by the caller. Sampled objects are kept for
 * the given time and then removed. Useful to implement time-limited running average and similar.
 */

public class Sampler<T>
{
    public Sampler(float sampleKeepTime)
    {
        mSampleKeepTime = sampleKeepTime;
    }

    public void ClearSamples()
    {
        mTimeValBuffer.Clear();
    }

    public void Sample(T val)
    {
        mTimeValBuffer.Add(new TimeVal(SystemTime.SysTime, val));
        this.Update();
    }

    /// <summary>
    /// Window length in the same units as SystemTime.SysTime.
    /// </summary>
    protected float mSampleKeepTime;

    protected List<TimeVal> mTimeValBuffer = new List<TimeVal>();

    protected void Update()
    {
        // Defaulting to Count means that when no entry is recent enough, all of them are removed.
        int idxToStartKeeping = mTimeValBuffer.Count;
        var keepThreshold = SystemTime.SysTime - mSampleKeepTime;

        for (int i = 0; i < mTimeValBuffer.Count; ++i)
            if (mTimeValBuffer[i].time >= keepThreshold)
            {
                idxToStartKeeping = i;
                break;
            }

        // Only the leading run of old entries is removed, which relies on the entries being in
        // insertion order with rising timestamps.
        mTimeValBuffer.RemoveRange(0, idxToStartKeeping);
    }

    public struct TimeVal
    {
        public TimeVal(float _time, T _val) { time = _time; val = _val; }
        public float time;
        public T val;
    }
}

public class LongValSampler : Sampler<long>
{
    public LongValSampler(float sampleKeepTime) : base(sampleKeepTime) { }

    public long GetAvgVal()
    {
        this.Update();

        // An empty window averages to 0 instead of dividing by zero.
        if (mTimeValBuffer.Count == 0)
            return 0;

        long sum = 0;

        foreach (Sampler<long>.TimeVal t in mTimeValBuffer)
            sum += t.val;

        // Integer division truncates, so the samples 1 and 2 average to 1.
        return sum / mTimeValBuffer.Count;
    }
}

public class FloatValSampler : Sampler<float>
{
    public FloatValSampler(float sampleKeepTime) : base(sampleKeepTime) { }

    public float GetAvgVal()
    {
        this.Update();

        if (mTimeValBuffer.Count == 0)
            return 0;

        float sum = 0;

        foreach (Sampler<float>.TimeVal t in mTimeValBuffer)
            sum += t.val;

        return sum / mTimeValBuffer.Count;
    }

    public float GetSignedSpeed()
    {
        this.Update();

        if (mTimeValBuffer.Count < 2)
            return 0;

        // The speed uses only the oldest and newest samples in the window, giving the change per
        // unit of SysTime.
        var t1 = mTimeValBuffer[0];
        var t2 = mTimeValBuffer[mTimeValBuffer.Count - 1];

        // This guards against dividing by zero or by a negative span when both ends share a
        // timestamp.
        if (t2.time <= t1.time)
            return 0;

        return (t2.val - t1.val) / (t2.time - t1.time);
    }

    public float GetScalarSpeed()
    {
        return Math.Abs(GetSignedSpeed());
    }
}
