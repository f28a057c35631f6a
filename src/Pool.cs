using UnityEngine;
using System.Collections.Generic;

// creates a pool for any object that has a parameterless constructor
public class Pool<T> where T : IReusable, new()
{
    // our catalogue of reusable items
    private Stack<T> mPool = new Stack<T>();

    // create our pool
    public Pool()
    {

    }

    // spawn a new instance of our type
    public T Spawn()
    {
        // default(T) is null for reference types, so a new T is built. For value types the default
        // value itself is returned.
        if (mPool.Count == 0)
        {
            T t = default(T);

            return t != null ? t : new T();
        }

        return mPool.Pop();
    }

    // despawn our spawned object
    public void Despawn(T item)
    {
        // Null items are ignored. Items are Reset on return, not on Spawn.
        if (item == null)
            return;

        item.Reset();
        mPool.Push(item);
    }
}
