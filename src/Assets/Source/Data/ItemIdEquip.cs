using UnityEngine;

/// <summary>
/// Item which is the existence of a certain type of clothes for visible/graphical modifications.
/// </summary>
[PersistentScriptableObject]
public class ItemIdEquip : ItemId
{
   [SerializeField]
   private EquipableItem _itemPrefab;

   public EquipableItem ItemPrefab
   {
      get { return _itemPrefab; }
   }
}
