/*
 * On-screen profiling overlay. Static Start and StopAndSample time named sections in SystemTime
 * ticks and feed a rolling sampler for each key. SetCustomString adds free-text lines. Each Loop
 * records one frame for the FPS counter. Render draws FPS, the process count, each key's average
 * time and the custom lines, one below another. All timing data is static, while the FPS counter
 * belongs to the instance.
 */
using System.Collections.Generic;

public class Profiler : SystemProcess
{
	private static Dictionary<string, long> sProfilerTimes = new Dictionary<string, long>();
	private static Dictionary<string, LongValSampler> sProfilerSamples = new Dictionary<string, LongValSampler>();
	private static Dictionary<string, string> sProfilerCustomStrings = new Dictionary<string, string>();
	private FPSCounter mFPSCounter = new FPSCounter();

	public static void Start(string key)
	{
		if(sProfilerTimes.ContainsKey(key))
		{
			sProfilerTimes[key] = SystemTime.SysTicks;
		}
		else
		{
			sProfilerTimes.Add(key, SystemTime.SysTicks);
		}
	}
	public static long Stop(string key)
	{
		if(!sProfilerTimes.ContainsKey(key))
		{
			return 0;
		}
		// Returns the ticks since Start without removing the key. If Start was never called for
		// the key, it returns 0.
		return SystemTime.SysTicks - sProfilerTimes[key];
	}
	public static void StopAndSample(string key)
	{
		// A Stop without a matching Start records nothing. The sampler for a key is created on its
		// first sample.
		if(sProfilerTimes.ContainsKey(key))
		{
			if(!sProfilerSamples.ContainsKey(key))
			{
				sProfilerSamples.Add(key, new LongValSampler(0.5f));
			}
			sProfilerSamples[key].Sample(SystemTime.SysTicks - sProfilerTimes[key]);
		}
	}
	public static void SetCustomString(string key, string s)
	{
		if(sProfilerCustomStrings.ContainsKey(key))
		{
			sProfilerCustomStrings[key] = s;
		}
		else
		{
			sProfilerCustomStrings.Add(key, s);
		}
	}
	public static void RemoveCustomString(string key)
	{
		if(sProfilerCustomStrings.ContainsKey(key))
		{
			sProfilerCustomStrings.Remove(key);
		}
	}

	public override void Loop()
	{
		mFPSCounter.Sample();
		// Custom strings last only until the next Loop, so they must be set again every frame to
		// stay on screen.
		sProfilerCustomStrings.Clear();
	}

	public override void Render()
	{
		float y = 10.0f;
		RenderLine(ref y, mFPSCounter.GetFPS().ToString("f0") + " fps");
		RenderLine(ref y, "Running processes: " + Core.Get.ProcessCount);
		foreach(KeyValuePair<string, LongValSampler> entry in sProfilerSamples)
		{
			// The sampled average is divided by 1000 and shown as ms, e.g. an average of 2500
			// ticks shows as 2.5 ms.
			RenderLine(ref y, entry.Key + ": " + (entry.Value.GetAvgVal() / 1000.0).ToString("f1") + " ms");
		}
		foreach(string val in sProfilerCustomStrings.Values)
		{
			RenderLine(ref y, val);
		}
	}

	private void RenderLine(ref float y, string line)
	{
		// Draws a white copy offset by half a pixel up and left behind the dark blue text, so it
		// reads on any background.
		Canvas.Get.DrawSystemText(9.5f, y - 0.5f, RGBColor.White, 18.0f, line);
		Canvas.Get.DrawSystemText(10.0f, y, RGBColor.DarkBlue, 18.0f, line);
		// Lines are 20 units apart, starting at y 10.
		y += 20.0f;
	}
}
