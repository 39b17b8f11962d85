using UnityEngine;

/// <summary>
/// Stupid item that dosn't do anythin'!
/// </summary>
[PersistentScriptableObject]
public class ItemIdNull : ItemId
{
}
