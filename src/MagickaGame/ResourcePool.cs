/*
 * Object pool that preallocates items through a caller-supplied allocator and moves them between a
 * free list and an in-use list. CreateItem takes the last free item and activates it.
 * ItemDestroyed deactivates an item and returns it to the free list. When no item is free, the
 * pool either doubles or returns null.
 */
using System.Collections.Generic;
using UnityEngine;

public class ResourcePool<T> : IResourcePool<T> where T : class, IResourcePoolItem<T>
{
	public delegate T AllocationDelegate();

	private List<T> itemsInUse;

	private List<T> freeItems;

	private AllocationDelegate allocator;

	public bool AllowGrowing { get; private set; }

	int IResourcePool<T>.FreeItems
	{
		get
		{
			return freeItems.Count;
		}
	}

	int IResourcePool<T>.ItemsInUse
	{
		get
		{
			return itemsInUse.Count;
		}
	}

	int IResourcePool<T>.Capacity
	{
		get
		{
			return freeItems.Capacity;
		}
	}

	public ResourcePool(int capacity, AllocationDelegate allocator, bool allowGrowing)
	{
		itemsInUse = new List<T>(capacity);
		freeItems = new List<T>(capacity);
		this.allocator = allocator;
		AllowGrowing = allowGrowing;
		AllocateItems(capacity);
	}

	T IResourcePool<T>.CreateItem(int priority)
	{
		if (freeItems.Count == 0)
		{
			if (AllowGrowing)
			{
				// Grows by the old free-list capacity. For example, a pool of 8 with every item in
				// use doubles both capacities to 16 and allocates 8 new items.
				int count = freeItems.Capacity;
				Debug.LogWarning("Increasing pool size.");
				freeItems.Capacity = freeItems.Capacity * 2;
				itemsInUse.Capacity = itemsInUse.Capacity * 2;
				AllocateItems(count);
			}
			else
			{
				Debug.LogWarning("No more items left in pool.");
				return null;
			}
		}
		// Taking from the end of the list avoids shifting the remaining items.
		T item = freeItems[freeItems.Count - 1];
		freeItems.RemoveAt(freeItems.Count - 1);
		itemsInUse.Add(item);
		item.Activate();
		return item;
	}

	void IResourcePool<T>.ItemDestroyed(T item)
	{
		item.Deactivate();
		// Removal searches the in-use list by equality, so its cost grows with the number of items
		// in use.
		itemsInUse.Remove(item);
		freeItems.Add(item);
	}

	private void AllocateItems(int count)
	{
		for (int i = 0; i < count; i++)
		{
			T val = allocator();
			val.OwningPool = this;
			freeItems.Add(val);
		}
	}
}
