// Stands in for the PriorityQueue<TPriority, TValue> utility (global namespace, so it wins the
// lookup over .NET's own): lowest priority first, handed on to .NET's PriorityQueue.
using System.Collections.Generic;

public class PriorityQueue<TPriority, TValue>
{
    private readonly System.Collections.Generic.PriorityQueue<TValue, TPriority> mQueue =
        new System.Collections.Generic.PriorityQueue<TValue, TPriority>();

    public bool IsEmpty
    {
        get { return mQueue.Count == 0; }
    }

    public KeyValuePair<TPriority, TValue> Peek()
    {
        TValue value;
        TPriority priority;
        mQueue.TryPeek(out value, out priority);
        return new KeyValuePair<TPriority, TValue>(priority, value);
    }

    public TValue DequeueValue()
    {
        return mQueue.Dequeue();
    }
}
