using System.Diagnostics;

public class SystemTime {
    public static float Time { get; private set; } = 0;
    public static float Delta { get; private set; } = 0;

    private static Stopwatch sStopWatch = new Stopwatch();
    private static long sPreviousFrameTicks = 0;

    public static long SysTicks {
        // Converts to microseconds, multiplying before dividing to keep precision, in double so the
        // product can't overflow; with Frequency 10,000,000, 25,000,000 ticks give 2,500,000.
        get { return (long)(sStopWatch.ElapsedTicks * 1000000d / Stopwatch.Frequency); }
    }

    public static float SysTime {
        get { return (float)sStopWatch.ElapsedTicks / (float)Stopwatch.Frequency; }
    }

    //
    // Init
    //
    // called to initialize systime
    // called from Core
    public static void Init() {
        sStopWatch.Start();
        sPreviousFrameTicks = SysTicks;
    }

    //
    // Reset
    //
    // called from Core to reset Time on new game load
    public static void Reset() {
        Time = 0;
        // Re-baselining here keeps the first Delta after a reset from including the time spent
        // loading.
        sPreviousFrameTicks = SysTicks;
    }

    //
    // Advance
    //
    // called to advance system time
    public static void Advance() {
        long currentTicks = SysTicks;

        // compute frame delta in seconds
        Delta = (float)((currentTicks - sPreviousFrameTicks) / 1000000d);

        Time += Delta;

        // Each Delta spans exactly one call to the next, so Time is the sum of frames.
        sPreviousFrameTicks = currentTicks;
    }
} // ~ class SystemTime
