using UnityEngine;

/// <summary>
/// Item that represents the existence of a certain spell.
/// </summary>
[PersistentScriptableObject]
public class ItemIdMagic : ItemId
{
   [SerializeField]
   private Elements[] _elements;

   [SerializeField]
   private IMagicInfo _magic;

   public int NumElements
   {
      get { return _elements.Length; }
   }

   public Elements GetElement(int i)
   {
      return _elements[i];
   }

   public Elements[] GetElements()
   {
       return _elements;
   }

   public IMagicInfo Magic
   {
      get { return _magic; }
   }
}
