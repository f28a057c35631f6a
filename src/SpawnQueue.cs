/*
 * Double-ended queue of pooled Element records held in a List. Callers take elements from
 * Element.Spawn and add them at either end. Removing or clearing returns them to the pool, after
 * which they may be reused, so callers must not keep references.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpawnQueue
{
	public class Element : IReusable
	{
		public float pos;
		public float length;
		public Car prefab;
		public int seed;
		
		#region Reusable
		/// <summary>
		/// The pool is static and shared by every queue, so an element released by one queue can be
		/// handed to any other.
		/// </summary>
		static Pool<Element> msPool = new Pool<Element>();
		
		public static Element Spawn()
		{
			return msPool.Spawn();
		}
		
		public static void Despawn(Element element)
		{
			msPool.Despawn(element);
		}
		#endregion
		
		public void Init(float pos, float length, Car prefab, int seed)
		{
			this.pos = pos;
			this.length = length;
			this.prefab = prefab;
			this.seed = seed;
		}      
		
		public void Reset()
		{
			pos = length = 0f;
			seed = 0;
			prefab = null;
		}
	}
	
	List<Element> mElements = new List<Element>();
	
	public void AddFirst(Element element)
	{
		// Inserting at index 0 shifts every stored element, so the cost grows with the queue's
		// length.
		mElements.Insert(0, element);
	}
	
	public void AddLast(Element element)
	{
		mElements.Add(element);
	}
	
	public bool Empty
	{
		get { return (mElements.Count == 0); } 
	}

	/// <summary>
	/// Both Remove methods need a non-empty queue; indexing an empty list throws, so check Empty
	/// first.
	/// </summary>
	public void RemoveFirst()
	{
		// before we remove it, despawn it (release it back to the appropriate pool) 
		Element.Despawn(mElements[0]);
		mElements.RemoveAt(0);
	}
	
	public void RemoveLast()
	{
		// before we remove it, despawn it (release it back to the appropriate pool) 
		Element.Despawn(mElements[mElements.Count - 1]);
		mElements.RemoveAt(mElements.Count - 1);
	}
	
	public void Clear()
	{
		for (int i = 0; i < mElements.Count; ++i)
			Element.Despawn(mElements[i]);

		mElements.Clear();
	}

	public Element First
	{
		get
		{ 
			// First and Last return null on an empty queue instead of throwing.
			if (mElements.Count == 0)
				return null;
			
			return mElements[0];
		}
	}
	
	public Element Last
	{
		get
		{
			if (mElements.Count == 0)
				return null;
			
			return mElements[mElements.Count - 1];
		}
	}
}
