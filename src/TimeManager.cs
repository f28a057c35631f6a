/*
 * Pauses the game by reference counting. Every held Lock raises mLockCount, and while the count is
 * above zero the time scale is 0 and, with muteSounds, audio is silenced. Locks come from the
 * static methods, which need the single instance that Awake registers. They are released by
 * Unlock, by name, or automatically in LateUpdate when their alive check fails or their timeout
 * passes in unscaled time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TimeManager : MonoBehaviour
{
	/// <summary>
	/// One pause request. LockTime and Unlock each act only when the state changes, so the count
	/// never moves twice for one lock.
	/// </summary>
	public class Lock
	{
		public delegate bool AliveCheckDelegate();
		
		private TimeManager mManager;
		private bool mLocked;
		private float mTime;
		private float mIntervalTime;

		public float aliveCheckInterval;
		public float timeout;

		public AliveCheckDelegate aliveCheckDelegate;

		internal Lock(TimeManager manager)
		{
			this.mManager = manager;
			this.mLocked = false;
			this.mTime = 0f;
			// A negative timeout means the lock never expires by time.
			this.timeout = -1f;
		}
		
		public bool IsLocked
		{
			get
			{
				return this.mLocked;
			}
		}
		
		public bool LockTime()
		{
			if (this.mLocked || this.mManager == null)
			{
				return false;
			}
			this.mLocked = true;
			this.mManager._AddLock(this);
			return true;
		}
		
		public bool Unlock()
		{
			if (this.mManager != null && this.mLocked)
			{
				this.mManager._UnlockTime(this);
				this._Unlock();
				return true;
			}
			return false;
		}
		
		internal void _Unlock()
		{
			this.mLocked = false;
		}
		
		internal bool _Update(float dt)
		{
			bool result = true;
			this.mTime += dt;
			// Both timers advance with the unscaled delta from LateUpdate, so they run on while
			// the lock holds the time scale at 0.
			this.mIntervalTime += dt;
			// Example: with interval 1 at 60 frames per second, the delegate is called about once
			// a second; a delegate returning false ends the lock.
			if (this.mIntervalTime >= this.aliveCheckInterval)
			{
				if (this.aliveCheckDelegate != null)
				{
					result &= this.aliveCheckDelegate();
				}
				this.mIntervalTime = 0f;
			}
			// Example: a timeout of 5 releases the lock after 5 seconds of unscaled time, even
			// while paused.
			if (this.timeout >= 0f && this.mTime >= this.timeout)
			{
				result = false;
			}
			return result;
		}
	}

	private int mLockCount;

	public bool muteSounds = true;
	
	public float defaultAliveCheckInterval = 1f;

	private List<Lock> mLocks = new List<Lock>();

	public Dictionary<string, Lock> mNamedLocks = new Dictionary<string, Lock>();

	private static TimeManager msInstance = null;

	public static bool IsPaused
	{
		get
		{
			return TimeManager.msInstance != null && TimeManager.msInstance.mLockCount > 0;
		}
	}

	private void Awake()
	{
		if (TimeManager.msInstance != null)
		{
			// A second manager destroys itself, so the first one and its locks survive across
			// scene loads.
			UnityEngine.Object.Destroy(base.gameObject);
			return;
		}
		TimeManager.msInstance = this;
		UnityEngine.Object.DontDestroyOnLoad(this);
	}
	
	public static Lock CreateLock()
	{
		if (TimeManager.msInstance == null)
		{
			throw new UnassignedReferenceException("TimeManager instance missing");
		}
		Lock lk = new Lock(TimeManager.msInstance);
		lk.aliveCheckInterval = TimeManager.msInstance.defaultAliveCheckInterval;
		return lk;
	}
	
	public static Lock LockTime()
	{
		Lock lk = TimeManager.CreateLock();
		lk.LockTime();
		return lk;
	}
	
	internal void _AddLock(Lock lk)
	{
		// Goes through the static instance, which is this object for every lock CreateLock made.
		TimeManager.msInstance._LockTime();
		this.mLocks.Add(lk);
	}

	/// <summary>
	/// Repeated calls with the same name return the one lock while it holds, so the lock count only
	/// goes up once per name; a lock that has been released is replaced by a new one.
	/// </summary>
	public static Lock LockTime(string name)
	{
		if (TimeManager.msInstance == null)
		{
			throw new UnassignedReferenceException("TimeManager instance missing");
		}
		if (name == null)
		{
			return null;
		}
		Lock lk = null;
		TimeManager.msInstance.mNamedLocks.TryGetValue(name, out lk);
		if (lk == null || !lk.IsLocked)
		{
			lk = TimeManager.LockTime();
			TimeManager.msInstance.mNamedLocks[name] = lk;
		}
		return lk;
	}
	
	public static bool UnlockTime(string name)
	{
		if (TimeManager.msInstance == null)
		{
			throw new UnassignedReferenceException("TimeManager instance missing");
		}
		Lock lk = null;
		TimeManager.msInstance.mNamedLocks.TryGetValue(name, out lk);
		// The name is removed before unlocking, so a name whose lock was already released returns
		// false.
		if (lk == null)
		{
			return false;
		}
		TimeManager.msInstance.mNamedLocks.Remove(name);
		return lk.Unlock();
	}

	private void _LockTime()
	{
		this.mLockCount++;
		this._UpdateLock();
	}
	
	private void _UnlockTime(Lock lk)
	{
		if (lk != null)
		{
			this.mLocks.Remove(lk);
		}
		this.mLockCount--;
		this._UpdateLock();
	}
	
	private void _UpdateLock()
	{
		// Recomputes global state from the count on every change; unpausing restores the volume to
		// GameSettings.MaxVolume rather than to a saved value.
		if (this.mLockCount > 0)
		{
			Time.timeScale = 0f;
			if (this.muteSounds)
			{
				AudioListener.volume = 0f;
			}
		}
		else
		{
			Time.timeScale = 1f;
			if (this.muteSounds)
			{
				AudioListener.volume = GameSettings.MaxVolume;
			}
		}
	}
	
	private void LateUpdate()
	{
		float deltaTime = Time.unscaledDeltaTime;
		// Walks backwards so RemoveAt does not skip entries; the bounds check covers a delegate
		// that unlocks other locks and shrinks the list mid-loop.
		for (int i = this.mLocks.Count - 1; i >= 0; i--)
		{
			if (i >= this.mLocks.Count)
			{
				continue;
			}
			Lock lk = this.mLocks[i];
			if (lk != null && lk.IsLocked)
			{
				bool alive = lk._Update(deltaTime);
				if (!alive)
				{
					lk._Unlock();
					this.mLocks.RemoveAt(i);
					// Passes null because the lock was already removed at i, so this call only
					// lowers the count.
					this._UnlockTime(null);
				}
			}
		}
	}
}
