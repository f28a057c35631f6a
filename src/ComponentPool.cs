/*
 * Preallocates a fixed number of disabled instances and moves them between an inactive list and an
 * active list. The pool never grows beyond the count given to the constructor.
 */
using UnityEngine;
using System.Collections.Generic;

public class ComponentPool<T> where T : IPoolable
{
    T[] mInstances;
    List<T> mActive;
    List<T> mInactive;
    
    
    
    public ComponentPool(T prefab, Transform parentTransform, int count)
    {
        mInstances = new T[count];
        mActive = new List<T>(count);
        mInactive = new List<T>(count);

        for (int i = 0; i < count; i++)
        {
            T newInstance = Object.Instantiate(prefab) as T;
            newInstance.transform.parent = parentTransform;
            newInstance.gameObject.SetActive(false);
            mInstances[i] = newInstance;
            mInactive.Add(newInstance);
        }
    }
    
    public T[] Instances
    {
        get
        {
            return mInstances;
        }
    }
    public List<T> Active
    {
        get
        {
            return mActive;
        }
    }
    public List<T> Inactive
    {
        get
        {
            return mInactive;
        }
        
    }
    
    
    
    
    
    
    
    
    
    
    
    /// <summary>
    /// Takes from the end of the inactive list, so the most recently freed instance is reused
    /// first. Returns default(T) once all instances are active.
    /// </summary>
    public T ActivateComponent()
    {
        T newInstance = default(T);


        if (mInactive.Count > 0)
        {
            newInstance = mInactive[mInactive.Count - 1];
            mInactive.RemoveAt(mInactive.Count - 1);
            mActive.Add(newInstance);



        }
        return newInstance;
    }
    public void DoUpdate()
    {
        bool active;
        // Iterating backwards lets RemoveAt drop the current entry without skipping the next one.
        // An instance whose DoUpdate returns false goes back to the inactive list.
        for (int i = mActive.Count - 1; i >= 0; i--)
        {
            active = mActive[i].DoUpdate();
            if (!active)
            {
                mInactive.Add(mActive[i]);
                mActive.RemoveAt(i);
            }
        }
    }
}
