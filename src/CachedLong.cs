/*
 * Caches the string form of a long so repeated SetValue calls with an unchanged value return the
 * same string without formatting again; the string is built lazily on first ToString.
 */
using UnityEngine;

public struct CachedLong
{
    public CachedLong(long value)
    {
        mString = null;
        mValue = value;
    }

    private string UpdateString()
    {
        mString = mValue.ToString();
        return mString;
    }

    public string SetValue(long value)
    {
        if (mString != null && value == mValue)
        {
            return mString;
        }
        mValue = value;
        return UpdateString();
    }

    public override string ToString()
    {
        if (mString == null)
        {
            return UpdateString();
        }
        return mString;
    }

    private string mString;
    private long mValue;
}
