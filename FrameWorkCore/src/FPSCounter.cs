/// <summary>
/// Estimates frames per second as sampled entries minus one, divided by the time between the first
/// and last entry.
/// </summary>
public class FPSCounter : Sampler<bool>
{
	public FPSCounter() : base(0.5f) {}

	public void Sample()
	{
		Sample(true);
	}
	public float GetFPS()
	{
		Update();
		int count = mTimeValBuffer.Count - 1;
		if(count < 1)
		{
			return 0.0f;
		}
		float t1 = mTimeValBuffer[0].time, t2 = mTimeValBuffer[count].time;
		if(t2 <= t1)
		{
			return 0.0f;
		}
		return count / (t2 - t1);
	}
}
