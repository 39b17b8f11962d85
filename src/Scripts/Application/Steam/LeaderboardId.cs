/*
 * Stores a Steam id string in an inspector-editable asset and exposes it read-only.
 */
using UnityEngine;

[PersistentScriptableObject]
public class LeaderboardId : ScriptableObject {
    [SerializeField]
    protected string _steamId;

    public string SteamId {
        get {
            return _steamId;
        }
    }
}
