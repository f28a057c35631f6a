/*
 * Per-lane lists of cars and collectables sorted by road position, plus lane state: id, speed,
 * offset, blocked flag, spawn counter, crash flag and two spawn queues. Entries come from a
 * per-list pool and are doubly linked to their neighbours, so callers can walk forward with Next.
 * CarEntry reads position and length live from its Car, while Entry<T> stores them at Init. Binary
 * searches in EntryList assume entries stay ordered by Position.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using PathologicalGames;

public class Lane {
	public interface IEntry<T> : IReusable {
		Lane Lane { get; }
		T Value { get; }
		
		IEntry<T> NextEntry { get; }
		IEntry<T> PrevEntry { get; }
		
		/// <summary>
		/// EntryList calls these to keep neighbour links current on insert and remove.
		/// </summary>
		void _SetNext(IEntry<T> e);
		void _SetPrev(IEntry<T> e);
		
		float Position { get; }
		float Length   { get; }
	}

	public class CarEntry : IEntry<Car> {
		private Lane mLane;

		private Car mCar;
		
		internal CarEntry mNext;
		internal CarEntry mPrev;

		public CarEntry() {
		}
		
		public void Init(Lane lane, Car car) {
			mLane = lane;
			mCar = car;
		}
		
		public void Reset() {
			mLane = null;
			mCar = null;
			mNext = null;
			mPrev = null;
		}
		
		public Lane Lane { get { return mLane; } }
		public Car Value { get { return mCar; } }
		
		public Car Car { get { return mCar; } }
		
		public IEntry<Car> NextEntry { get { return mNext; } }
		public IEntry<Car> PrevEntry { get { return mPrev; } }
		
		public void _SetNext(IEntry<Car> e) {
			// The cast throws InvalidCastException if another entry type is linked.
			mNext = (CarEntry)e;
		}
		public void _SetPrev(IEntry<Car> e) {
			mPrev = (CarEntry)e;
		}
		
		public CarEntry Next { get { return mNext; } }
		public CarEntry Prev { get { return mPrev; } }
		
		/// <summary>
		/// Read from the car each time, so the value changes as the car moves.
		/// </summary>
		public float Position { get { return mCar.BahnPosition; } }
		public float Length   { get { return mCar.length; } }
	}

	public class Entry<T> : IEntry<T> {
		private Lane mLane;
		private float mPosition;
		private float mLength;
		private T mValue;
		
		private Entry<T> mNext;
		private Entry<T> mPrev;
		
		public Entry() {
		}
		
		public void Init(Lane lane, float pos, float length, T value) {
			mLane = lane;
			mPosition = pos;
			mLength = length;
			mValue = value;
		}
		
		public void Reset() {
			mLane = null;
			mPosition = mLength = 0f;
			mValue = default(T);
			mNext = null;
			mPrev = null;
		}

		public Lane Lane { get { return mLane; } }
		public T Value { get { return mValue; } }

		public IEntry<T> NextEntry { get { return mNext; } }
		public IEntry<T> PrevEntry { get { return mPrev; } }

		public void _SetNext(IEntry<T> e) {
			mNext = (Entry<T>)e;
		}
		public void _SetPrev(IEntry<T> e) {
			mPrev = (Entry<T>)e;
		}

		public float Position { get { return mPosition; } }
		public float Length { get { return mLength; } }
	}
	
	public class EntryList<T, Entry> where Entry : IEntry<T>, new() {
		private List<Entry> mEntries = new List<Entry>();
		private Pool<Entry> mPool = new Pool<Entry>();
		
		/// <summary>
		/// Returns a pooled entry that isn't yet in the list; the caller must Init it, then Insert
		/// it.
		/// </summary>
		public Entry SpawnEntry() {
			return mPool.Spawn();
		}
		
		public int Count { get { return mEntries.Count; } }
		/// <summary>
		/// Yields default, which is null for class entries, when the list is empty.
		/// </summary>
		public Entry First { get { 
				if(mEntries.Count == 0)
					return default(Entry);
				return mEntries[0]; 
			} }
		public Entry Last { get { 
				if(mEntries.Count == 0)
					return default(Entry);
				return mEntries[mEntries.Count-1]; 
			} }
		
		/// <summary>
		/// Returns the first entry whose front end (Position + Length/2) lies beyond pos, or
		/// default. Entries at 10 and 20 of length 4 have fronts 12 and 22; pos 15 gives the entry
		/// at 20, and pos 25 gives default.
		/// </summary>
		public Entry GetNext(float pos) {
			int lo = 0, hi = mEntries.Count-1;
			while(hi >= lo) {
				int mid = lo + (hi-lo)/2;
				Entry elem = mEntries[mid];
				if(pos < elem.Position + elem.Length*0.5f)
					hi = mid-1;
				else
					lo = mid+1;
			}
			
			// The search leaves hi at the last entry whose front is at or behind pos, so hi+1 is
			// the first one ahead.
			if(hi + 1 < mEntries.Count)
				return mEntries[hi+1];
			else
				return default(Entry);
		}
		
		/// <summary>
		/// Linear scan; an entry goes after all entries of equal Position and is linked to both
		/// neighbours.
		/// </summary>
		public void Insert(Entry entry) {
			int i = 0;
			for(i=0; i<=mEntries.Count; ++i) {
				if(i == mEntries.Count || entry.Position < mEntries[i].Position) {
					mEntries.Insert(i, entry);
					
					if(i > 0) {
						mEntries[i-1]._SetNext(entry);
						entry._SetPrev(mEntries[i-1]);	
					}
					if(i+1 < mEntries.Count) {
						mEntries[i+1]._SetPrev(entry);
						entry._SetNext(mEntries[i+1]);
					}

					break;
				}
			}
		}

		/// <summary>
		/// Finds the entry by reference, using Position to steer the binary search; returns -1 for
		/// null or when not found.
		/// </summary>
		public int IndexOf(Entry entry) {
			if(entry == null)
				return -1;
			
			int lo = 0, hi = mEntries.Count-1;
			while(hi >= lo) {
				int mid = lo + (hi-lo)/2;
				Entry elem = mEntries[mid];
				if(object.ReferenceEquals(entry, elem))
					return mid;
				if(entry.Position < elem.Position)
					hi = mid-1;
				else
					lo = mid+1;
			}
			return -1;
		}
		
		/// <summary>
		/// Unlinks the neighbours, drops the entry from the list and returns it to the pool;
		/// returns false if the entry isn't found.
		/// </summary>
		public bool Remove(Entry entry) {
			int idx = IndexOf(entry);
			if(idx == -1)
				return false;
			
			if(entry.PrevEntry != null)
				entry.PrevEntry._SetNext(entry.NextEntry);
			if(entry.NextEntry != null)
				entry.NextEntry._SetPrev(entry.PrevEntry);
			
			mEntries.RemoveAt(idx);
			
			mPool.Despawn(entry);
			return true;
		}
	}

	private int mLaneId;
	private float mLaneSpeed;
	private float mLaneOffset;
	private bool mBlocked = false;
	private int mSpawnCounter;
	
	public bool Crashed = false;
	public int CrashCounter = 0;

	/// <summary>
	/// Sets the counter to 2 once; further calls do nothing while Crashed stays true.
	/// </summary>
	public void Crash() {
		if(Crashed)
			return;
		
		CrashCounter = 2;
		Crashed = true;
	}
	
	public CarEntry First { get { return mEntries.First; } }
	public CarEntry Last  { get { return mEntries.Last;  } }
	
	public bool Blocked { get { return mBlocked; } set { mBlocked = value; } }
	
	public int SpawnCounter { get { return mSpawnCounter; } set { mSpawnCounter = value; } }
	
	private EntryList<Car, CarEntry> mEntries = new EntryList<Car, CarEntry>();
	private EntryList<Collectable, Entry<Collectable>> mCollectables = new EntryList<Collectable, Entry<Collectable>>();

	public EntryList<Collectable, Entry<Collectable>> Collectables { get { return mCollectables; } }
	
	private SpawnQueue mQueueAhead = new SpawnQueue();
	private SpawnQueue mQueueBehind = new SpawnQueue();

	public CarEntry GetNext(float pos) {
		return mEntries.GetNext(pos);
	}
	/// <summary>
	/// True when the first car not yet passed at lo starts (its rear) before hi, e.g. a car at 50
	/// of length 4 is in range 40..49 since 48 &lt; 49.
	/// </summary>
	public bool HasCarInRange(float lo, float hi) {
		CarEntry next = GetNext(lo);
		if(next == null)
			return false;
		
		return (next.Position - next.Length*0.5f < hi);
	}
	public Car GetNextCar(float pos) {
		CarEntry next = GetNext(pos);
		if(next == null)
			return null;
		
		return next.Car;
	}
	/// <summary>
	/// Creates, initialises and inserts in one call, keeping the pool's spawn, Init, Insert order.
	/// </summary>
	public CarEntry InsertCarEntry(Car car) {
		CarEntry entry = mEntries.SpawnEntry();
			entry.Init(this, car);
		mEntries.Insert(entry);
		return entry;
	}
	/// <summary>
	/// Writes this lane's cars into carList from idx in road order, overwriting existing slots
	/// before appending. It skips cars whose ChangingEntry is this entry. The returned next free
	/// index lets several lanes fill one list in turn.
	/// </summary>
	public int UpdateCars(float time, List<Car> carList, int idx) {
		int n = carList.Count;
		CarEntry entry = mEntries.First;
		while(entry != null) {
			Car car = entry.Car;
			if(car.ChangingEntry == entry)
				car = null;
			
			// Moves to the next entry before the car is used.
			entry = entry.Next;
			if(car != null) {
				if(idx >= n)
					carList.Add(car);
				else
					carList[idx] = car;
				++idx;
			}
		}
		return idx;
	}
	public int IndexOfCarEntry(CarEntry entry) {
		return mEntries.IndexOf(entry);
	}
	public bool RemoveCarEntry(CarEntry entry) {
		return mEntries.Remove(entry);
	}

	/// <summary>
	/// Collects each collectable from the first one ahead of lo while its rear is below hi, and
	/// returns how many were collected.
	/// </summary>
	public int RemoveCollectablesInRange(float lo, float hi) {
		IEntry<Collectable> elem = mCollectables.GetNext(lo);

		int count = 0;
		while(elem != null) {
			if(elem.Position - elem.Length*0.5f < hi) {
				elem.Value.DoCollect();
				++count;
				elem = elem.NextEntry;
			}
			else
				elem = null;
		}
		return count;
	}
	
	public Lane(int laneId, float laneSpeed) {
		mLaneId = laneId;
		mLaneSpeed = laneSpeed;
		// Lanes start with zero offset; LaneOffset can set it later.
		mLaneOffset = 0;
	}
	
	public int LaneId { get { return mLaneId; } }
	public float LaneSpeed { get { return mLaneSpeed; } }
	public float LaneOffset { get { return mLaneOffset; } set { mLaneOffset = value; } }
	
	public SpawnQueue QueueAhead { get { return mQueueAhead; } }
	public SpawnQueue QueueBehind { get { return mQueueBehind; } }
}
