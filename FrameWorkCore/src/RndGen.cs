using System;

public class RndGen
{
    // random number generator
    private static Random sRndGen = new Random();

    // get random integer between min and max, included
    public static int GetInt(int min, int max)
    {
        // A max below min gives 0.
        if (max < min)
            return 0;

        // Random.Next excludes its upper bound, hence the +1; max equal to int.MaxValue overflows
        // this sum.
        return sRndGen.Next(min, max + 1);
    }
}
