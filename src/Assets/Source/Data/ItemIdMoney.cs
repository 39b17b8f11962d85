/*
 * Item carrying a money amount, which defaults to 100 when not set in the inspector.
 */
using UnityEngine;

public class ItemIdMoney : ItemId
{
   [SerializeField]
   private int _money = 100;

   public int Money
   {
      get { return _money; }
   }
}
