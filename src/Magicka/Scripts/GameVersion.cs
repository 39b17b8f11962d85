using UnityEngine;

/// <summary>
/// The game's version, kept in an asset.
/// </summary>
public class GameVersion : ScriptableObject
{
    [SerializeField]
    private string _version = string.Empty;

    public string Version
    {
        get { return _version; }
    }
}
