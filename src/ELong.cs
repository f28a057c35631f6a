/// <summary>
/// A long held in a struct of its own (coins and counters of a run); it converts to and from
/// long without a cast, so it is used as a plain long.
/// </summary>
public struct ELong
{
    private long mValue;

    public ELong(long value)
    {
        mValue = value;
    }

    public static implicit operator ELong(long value)
    {
        return new ELong(value);
    }

    public static implicit operator long(ELong value)
    {
        return value.mValue;
    }

    public override string ToString()
    {
        return mValue.ToString();
    }
}
