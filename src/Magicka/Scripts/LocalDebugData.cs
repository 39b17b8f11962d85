using UnityEngine;

/// <summary>
/// Developer switches kept in a local asset.
/// </summary>
public class LocalDebugData : ScriptableObject
{
    [SerializeField]
    private bool _unlockAllLevels;

    [SerializeField]
    private bool _unlockAllItems;

    public bool UnlockAllLevels
    {
        get { return _unlockAllLevels; }
    }

    public bool UnlockAllItems
    {
        get { return _unlockAllItems; }
    }
}
