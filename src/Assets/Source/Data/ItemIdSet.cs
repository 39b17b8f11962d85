/*
 * Bundle item that lists other items, scenes and towns to unlock, plus per-item consumable counts.
 * Callers receive the stored arrays themselves rather than copies. Consumable counts are found by
 * a linear search over the item and count pairs.
 */
using System;
using UnityEngine;

/// <summary>
/// Special item which contains an array of other items.
/// Used both as containers and unlocks.
/// </summary>
[PersistentScriptableObject]
public class ItemIdSet : ItemId
{
   [SerializeField]
   private ItemId[] _itemsToUnlock;

   [Serializable]
   public class ConsumableCount
   {
       [SerializeField]
       private ItemId _item;

       [SerializeField]
       private int _count;

       public ItemId Item
       {
           get { return _item; }
       }

       public int Count
       {
           get { return _count; }
       }
   }

   [SerializeField]
   private ConsumableCount[] _consumableCounts;

   [SerializeField]
   private SceneId[] _scenesToUnlock;

   [SerializeField]
   private TownId[] _townsToUnlock;

   public ItemId[] GetItemsToUnlock()
   {
      return _itemsToUnlock;
   }

   /// <summary>
   /// Returns the count of the first pair whose item equals forItem, or 0 when none matches. Later
   /// duplicates are never read.
   /// </summary>
   public int GetConsumableCount(ItemId forItem)
   {
       foreach (var cc in _consumableCounts)
       {
           if (cc.Item == forItem)
               return cc.Count;
       }

       return 0;
   }

   public SceneId[] GetScenesToUnlock()
   {
       return _scenesToUnlock;
   }

   public TownId[] GetTownsToUnlock()
   {
       return _townsToUnlock;
   }
}
