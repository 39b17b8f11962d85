/*
 * Hands out items from a fixed set that the allocator creates up front, moving each item between a
 * free list and an in-use list. CreateItem takes the last free item. When none are free, it takes
 * the in-use item with the highest CurrentPriority above the requested one, calls Reuse on it, or
 * returns null if none qualifies. ItemDestroyed deactivates an item and puts it back on the free
 * list.
 */
using System.Collections.Generic;
using UnityEngine;

public class ReusingResourcePool<TPooledType> : IResourcePool<TPooledType> where TPooledType : class, IResourcePoolItem<TPooledType>
{
	public delegate TPooledType AllocationDelegate();

	private List<TPooledType> itemsInUse;

	private List<TPooledType> freeItems;

	private AllocationDelegate allocator;

	int IResourcePool<TPooledType>.FreeItems
	{
		get
		{
			return freeItems.Count;
		}
	}

	int IResourcePool<TPooledType>.ItemsInUse
	{
		get
		{
			return itemsInUse.Count;
		}
	}

	int IResourcePool<TPooledType>.Capacity
	{
		get
		{
			return freeItems.Capacity;
		}
	}

	public ReusingResourcePool(int capacity, AllocationDelegate allocator)
	{
		itemsInUse = new List<TPooledType>(capacity);
		freeItems = new List<TPooledType>(capacity);
		this.allocator = allocator;
		AllocateItems(capacity);
	}

	TPooledType IResourcePool<TPooledType>.CreateItem(int priority)
	{
		TPooledType val;
		if (freeItems.Count == 0)
		{
			Debug.LogWarning("No more items left in the pool, reusing oldest with lower priority.");
			// Starting at the requested priority means only items with a strictly larger
			// CurrentPriority qualify; e.g. a request of 2 among in-use priorities 1, 3 and 5
			// picks the 5.
			int lowestPriority = priority;
			int reuseIndex = -1;
			for (int i = 0; i < itemsInUse.Count; i++)
			{
				TPooledType inUse = itemsInUse[i];
				if (lowestPriority < inUse.CurrentPriority)
				{
					reuseIndex = i;
					lowestPriority = inUse.CurrentPriority;
				}
			}
			if (reuseIndex >= 0)
			{
				val = itemsInUse[reuseIndex];
				itemsInUse.RemoveAt(reuseIndex);
				val.Reuse();
			}
			else
			{
				return null;
			}
		}
		else
		{
			// Taking the last element avoids shifting the rest of the list on removal.
			val = freeItems[freeItems.Count - 1];
			freeItems.RemoveAt(freeItems.Count - 1);
		}
		itemsInUse.Add(val);
		val.Activate();
		return val;
	}

	void IResourcePool<TPooledType>.ItemDestroyed(TPooledType item)
	{
		item.Deactivate();
		itemsInUse.Remove(item);
		freeItems.Add(item);
	}

	private void AllocateItems(int count)
	{
		for (int i = 0; i < count; i++)
		{
			TPooledType item = allocator();
			// Each item records this pool as its owner.
			item.OwningPool = this;
			freeItems.Add(item);
		}
	}
}
