// A simple semi-random number generator which can be used for e.g. networking
// or mirroring
using System;

public class SemiRandom
{
    public static readonly int MaxSeed = Int32.MaxValue;

    private int mCurrent;

    public SemiRandom() { } // for networking

    public SemiRandom(int seed)
    {
        mCurrent = seed;
    }

    /// <summary>
    /// One linear congruential step. The stored state updates with wrapping int arithmetic, and the
    /// mask clears the sign bit, so callers get a value from 0 to Int32.MaxValue. With seed 0, the
    /// first result is 2531011.
    /// </summary>
    private int GetNext()
    {
      	const int MULT = 214013;
        const int CONST = 2531011;

        return ( mCurrent = mCurrent * MULT + CONST ) & Int32.MaxValue; 
    }

    /// <summary>
    /// This is the full state, which can be negative, unlike any value GetNext returns.
    /// </summary>
    public int Seed
    {
        get { return mCurrent; }
        set { mCurrent = value; }
    }

    public int NextInt
    {
        get { return GetNext(); }
    }

    public float NextFloat
    {
        get { return (float)GetNext() / (float)Int32.MaxValue; }
    }

    public int Range(int min, int max)
    {
        // The result lies in [min, max) and needs max greater than min; equal bounds divide by
        // zero.
        return min + GetNext() % (max - min);
    }

    public float Range(float min, float max)
    {
        return min + NextFloat * (max - min);
    }
}
