using UnityEngine;

/// <summary>
/// Item which contains a certain use.
/// </summary>
public abstract class ItemIdUse : ItemId
{
   public abstract bool Invoke(IEntity entity, Vector3 position);
}
