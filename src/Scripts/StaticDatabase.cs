/*
 * Unity component that serves as the lookup table for the game's scenes, towns, items and magic
 * definitions, plus the folder lists for items, magics and tutorials. It converts asset names to
 * shorter perma ids and back. Folding replaces each configured key substring with "$" and a
 * one-character code, and unfolding turns each "$code" pair back into its key. The four
 * translation dictionaries are built lazily from the serialized key arrays on first use.
 * GetChecksum combines the per-asset checksums into one cached value that is reset on enable and
 * disable. Name lookups ignore case and throw on a miss, while the magic lookup returns null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class StaticDatabase : MonoBehaviour {
    [SerializeField]
    private SceneId _worldMapScene;
    [SerializeField]
    private SceneId _mainMenuScene;
    [SerializeField]
    private SceneId _splashScene;
    [SerializeField]
    private string[] _directoriesForItems;
    [SerializeField]
    private string[] _directoriesForMagics;
    [SerializeField]
    private string[] _directoriesForTutorials;

    [SerializeField]
    private PermaIdKey[] _permaIdKeys;
    [SerializeField]
    private PermaIdKey[] _permaIdSceneKeys;

    [SerializeField, HideInInspector]
    private SceneId[] _episodeScenes;
    [SerializeField, HideInInspector]
    private SceneId[] _additionalScenes;
    [SerializeField, HideInInspector]
    private TownId[] _towns;
    [SerializeField, HideInInspector]
    private ItemId[] _items;
    [SerializeField, HideInInspector]
    private IMagicInfo[] _magics;

    /// <summary>
    /// 0 means not yet computed; GetChecksum never leaves 0 as a real result.
    /// </summary>
    private long checksum = 0;

    [Serializable]
    public class PermaIdKey {
        [SerializeField]
        private string _key;
        /// <summary>
        /// Only the first character is used as the code. An empty string makes Replace throw
        /// IndexOutOfRangeException.
        /// </summary>
        [SerializeField]
        private string _replace = "0";

        public string Key {
            get {
                return _key;
            }
        }

        public char Replace {
            get {
                return _replace[0];
            }
        }
    }

    private Dictionary<string, string> permaIdKeys;
    private Dictionary<char, string> unPermaIdKeys;
    private Dictionary<string, string> permaIdSceneKeys;
    private Dictionary<char, string> unPermaIdSceneKeys;

    /// <summary>
    /// Maps each key to "$" plus its code; for example, key "Forest" with code 'F' maps to "$F".
    /// Dictionary.Add throws if the same key appears twice.
    /// </summary>
    private static Dictionary<string, string> SetupPermaDictonary(PermaIdKey[] keys) {
        Dictionary<string, string> result = new Dictionary<string, string>();
        foreach (var pair in keys) {
            result.Add(pair.Key, "$" + pair.Replace);
        }

        return result;
    }

    /// <summary>
    /// Reverse map from code character back to key; two keys sharing a code make Add throw.
    /// </summary>
    private static Dictionary<char, string> SetupUnpermaDictionary(PermaIdKey[] keys) {
        Dictionary<char, string> result = new Dictionary<char, string>();
        foreach (var pair in keys) {
            result.Add(pair.Replace, pair.Key);
        }

        return result;
    }

    /// <summary>
    /// Built on first access and then cached, so later changes to _permaIdKeys are not picked up
    /// while this component lives.
    /// </summary>
    private Dictionary<string, string> IdToPermaDictionary {
        get {
            if (this.permaIdKeys == null) {
                this.permaIdKeys = SetupPermaDictonary(this._permaIdKeys);
            }

            return this.permaIdKeys;
        }
    }

    private Dictionary<char, string> PermaToIdDictionary {
        get {
            if (this.unPermaIdKeys == null) {
                this.unPermaIdKeys = SetupUnpermaDictionary(this._permaIdKeys);
            }

            return this.unPermaIdKeys;
        }
    }

    private Dictionary<string, string> IdToPermaSceneDictionary {
        get {
            if (this.permaIdSceneKeys == null) {
                this.permaIdSceneKeys = SetupPermaDictonary(this._permaIdSceneKeys);
            }

            return this.permaIdSceneKeys;
        }
    }

    private Dictionary<char, string> PermaToIdSceneDictionary {
        get {
            if (this.unPermaIdSceneKeys == null) {
                this.unPermaIdSceneKeys = SetupUnpermaDictionary(this._permaIdSceneKeys);
            }

            return this.unPermaIdSceneKeys;
        }
    }

    /// <summary>
    /// Applies each replacement in the dictionary's enumeration order. Example with "Forest"→"$F":
    /// "ForestCave" becomes "$FCave". When one key contains another, the result depends on that
    /// order.
    /// </summary>
    private static string FoldIdString(string str, Dictionary<string, string> dictionary) {
        string res = str;
        foreach (var pair in dictionary) {
            res = res.Replace(pair.Key, pair.Value);
        }
        return res;
    }

    /// <summary>
    /// Walks the string once, and a "$" marks the next character as a code. A known code emits its
    /// key; an unknown one emits "$" followed by that character. Example with 'F'→"Forest":
    /// "$FCave" gives "ForestCave" and "$Q" stays "$Q". A trailing "$" is dropped.
    /// </summary>
    private static string UnfoldIdString(string str, Dictionary<char, string> dictionary) {
        // Strings with no "$" cannot contain codes, so they are returned as they are.
        if (!str.Contains("$")) {
            return str;
        }

        string res = string.Empty;
        bool isReplace = false;
        foreach(char chr in str) {
            if (isReplace) {
                isReplace = false;

                string replacement;
                if (dictionary.TryGetValue(chr, out replacement)) {
                    res += replacement;
                    continue;
                }

                res += '$';
            }

            if (chr == '$') {
                isReplace = true;
                continue;
            }

            res += chr;
        }

        return res;
    }

    public string GetPermaIdForItem(ItemId item) {
        return FoldIdString(item.name, this.IdToPermaDictionary);
    }

    public string GetItemIdFromPermaId(string permaId) {
        return UnfoldIdString(permaId, this.PermaToIdDictionary);
    }

    public string GetPermaIdForScene(SceneId scene) {
        return FoldIdString(scene.name, this.IdToPermaSceneDictionary);
    }

    /// <summary>
    /// Towns fold with the scene key table, not the item table.
    /// </summary>
    public string GetPermaIdForTown(TownId town) {
        return FoldIdString(town.name, this.IdToPermaSceneDictionary);
    }

    public string GetSceneIdFromPermaId(string permaId) {
        return UnfoldIdString(permaId, this.PermaToIdSceneDictionary);
    }

    /// <summary>
    /// Towns and scenes share the same key tables, so the unfolding is identical.
    /// </summary>
    public string GetTownIdFromPermaId(string permaId) {
        return GetSceneIdFromPermaId(permaId);
    }

    public SceneId WorldMapScene {
        get {
            return _worldMapScene;
        }
    }

    public SceneId MainMenuScene {
        get {
            return _mainMenuScene;
        }
    }

    public SceneId SplashScene {
        get {
            return _splashScene;
        }
    }

    public IEnumerable<string> GetMagicDirectories() {
        return _directoriesForMagics;
    }

    public IEnumerable<string> GetItemDirectories() {
        return _directoriesForItems;
    }

    public IEnumerable<string> GetTutorialDirectories() {
        return _directoriesForTutorials;
    }
    
    #region OnEnable/OnDisable
    /// <summary>
    /// Resetting here makes the next GetChecksum recompute from the current arrays.
    /// </summary>
    void OnEnable() {
        checksum = 0;
    }

    void OnDisable() {
        checksum = 0;
    }

    /// <summary>
    /// Multiplies by 11 and then adds the next part, in a fixed order: world map, main menu,
    /// episode scenes, additional scenes, towns, items, magics. The splash scene is not included.
    /// Example with world map 2, main menu 3 and empty arrays: 5*11=55, +2=57, *11=627, +3=630.
    /// Long arithmetic wraps on overflow unless the build checks overflow.
    /// </summary>
    public long GetChecksum() {
        if (checksum != 0) {
            return checksum;
        }

        checksum = 5;
        checksum *= 11;
        checksum += _worldMapScene.GetChecksum();
        checksum *= 11;
        checksum += _mainMenuScene.GetChecksum();
        foreach (SceneId contextScene in _episodeScenes) {
            checksum *= 11;
            checksum += contextScene.GetChecksum();
        }
        foreach (SceneId contextScene in _additionalScenes) {
            checksum *= 11;
            checksum += contextScene.GetChecksum();
        }
        foreach (TownId contextTown in _towns) {
            checksum *= 11;
            checksum += contextTown.GetChecksum();
        }
        foreach (ItemId contextItem in _items) {
            checksum *= 11;
            checksum += contextItem.GetChecksum();
        }
        foreach (IMagicInfo context in _magics) {
            checksum *= 11;
            checksum += context.GetChecksum();
        }

        // A real total of 0 is stored as -1, which keeps 0 free as the not-computed marker.
        if (checksum == 0) {
            checksum = -1;
        }

        return checksum;
    }
    #endregion

    /// <summary>
    /// Searches episode scenes, then additional scenes, then the main menu, world map and splash
    /// scenes. The first name match, ignoring case, wins.
    /// </summary>
    public SceneId GetScene(string sceneName) {
        StringComparer comp = StringComparer.OrdinalIgnoreCase;
        
        foreach (SceneId context in _episodeScenes) {
            if (comp.Compare(sceneName, context.name) == 0) {
                return context;
            }
        }

        foreach(SceneId context in _additionalScenes) {
            if (comp.Compare(sceneName, context.name) == 0) {
                return context;
            }
        }
        
        if (comp.Compare(sceneName, _mainMenuScene.name) == 0) {
            return _mainMenuScene;
        }

        if (comp.Compare(sceneName, _worldMapScene.name) == 0) {
            return _worldMapScene;
        }

        if (comp.Compare(sceneName, _splashScene.name) == 0) {
            return _splashScene;
        }
        
        throw new ArgumentException(sceneName + " is not a valid scene name.", "sceneName");
    }

    /// <summary>
    /// Unfolds the perma id to a scene name and then looks it up, so an unknown result throws
    /// ArgumentException.
    /// </summary>
    public SceneId GetSceneFromPermaId( string permaId ) {
        return GetScene(GetSceneIdFromPermaId(permaId) );
    }

    /// <summary>
    /// Indices below the episode count pick an episode scene, and the next range picks an
    /// additional scene. Example with 4 episodes and 2 additional scenes: 5 gives
    /// _additionalScenes[1], and 6 is checked against the menu and world map NetworkIndex values. A
    /// negative index reaches the array and throws IndexOutOfRangeException.
    /// </summary>
    public SceneId GetScene(int sceneIndex) {
        if (sceneIndex < _episodeScenes.Length) {
            return _episodeScenes[sceneIndex];
        }

        if (sceneIndex < _episodeScenes.Length + _additionalScenes.Length) {
            return _additionalScenes[sceneIndex - _episodeScenes.Length];
        }

        if (sceneIndex == _mainMenuScene.NetworkIndex) {
            return _mainMenuScene;
        }

        if (sceneIndex == _worldMapScene.NetworkIndex) {
            return _worldMapScene;
        }

        throw new ArgumentOutOfRangeException("sceneIndex", sceneIndex.ToString(Services.DataCulture) + " is not a valid scene index.");
    }

    /// <summary>
    /// Compares against each town's TownName, ignoring case.
    /// </summary>
    public TownId GetTown(string townName) {
        foreach(TownId context in _towns) {
            if (string.Compare(townName, context.TownName, StringComparison.OrdinalIgnoreCase) == 0) {
                return context;
            }
        }

        throw new ArgumentException(townName + " is not a valid town name.", "townName");
    }

    public TownId GetTown(int townIndex) {
        // A negative index reaches the array and throws IndexOutOfRangeException, not
        // ArgumentOutOfRangeException.
        if (townIndex < _towns.Length) {
            return _towns[townIndex];
        }

        throw new ArgumentOutOfRangeException("townIndex", townIndex.ToString(Services.DataCulture) + " is not a valid town index.");
    }

    public TownId GetTownFromPermaId(string permaId) {
        string townId = GetTownIdFromPermaId(permaId);
        return GetTown(townId);
    }

    /// <summary>
    /// Compares against each item's Id, ignoring case.
    /// </summary>
    public ItemId GetItem(string itemName) {
        foreach (ItemId context in _items) {
            if( string.Compare(itemName, context.Id, StringComparison.OrdinalIgnoreCase) == 0 ) {
                return context;
            }
        }

        throw new ArgumentException(itemName + " is not a valid item name.", "itemName");
    }

    /// <summary>
    /// Unfolds with the item key table and then looks up by Id, so an unmatched result throws
    /// ArgumentException.
    /// </summary>
    public ItemId GetItemFromPermaId(string permaId) {
        string itemId = GetItemIdFromPermaId(permaId);
        return GetItem(itemId);
    }

    public ItemId GetItem(int itemIndex) {
        if (itemIndex < _items.Length) {
            return _items[itemIndex];
        }

        throw new ArgumentOutOfRangeException("itemIndex", itemIndex.ToString(Services.DataCulture) + " is not a valid item index.");
    }

    public IEnumerable<SceneId> GetScenes() {
        return _episodeScenes;
    }

    public IEnumerable<SceneId> GetAdditionalScenes() {
        return _additionalScenes;
    }

    public IEnumerable<TownId> GetTowns() {
        return _towns;
    }

    public IEnumerable<ItemId> GetItems() {
        return _items;
    }

    public IEnumerable<IMagicInfo> GetMagics() {
        return _magics;
    }

    /// <summary>
    /// Linear search by NetworkIndex that returns the first match, or null when none matches.
    /// </summary>
    public IMagicInfo GetMagicForId(int networkId) {
        foreach( IMagicInfo magic in _magics ) {
            if (magic.NetworkIndex == networkId) {
                return magic;
            }
        }

        return null;
    }
}
