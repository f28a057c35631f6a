/*
 * Owns one TimeManager lock per component, created on the first Lock and reused afterwards, and
 * releases it when the object is destroyed.
 */
using UnityEngine;

public class TimeLock : MonoBehaviour
{
	private TimeManager.Lock mLock;

	public void Lock()
	{
		if (this.mLock == null)
		{
			this.mLock = TimeManager.CreateLock();
		}
		this.mLock.LockTime();
	}

	public void Unlock()
	{
		if (this.mLock != null)
		{
			this.mLock.Unlock();
		}
	}
	
	private void OnDestroy()
	{
		this.Unlock();
	}
}
