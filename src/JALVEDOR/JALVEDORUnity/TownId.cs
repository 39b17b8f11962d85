using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Represents town, that is a spot in the pause menu used to enter lobbies, and buy shop items.
/// </summary>
[PersistentScriptableObject]
public class TownId : ScriptableObject
{

    /// <summary>
    /// Should be kept in sync with GameClient.TownFlags.
    /// </summary>
    [Flags]
    public enum ItemState
    {
        Unlocked    = 0,

        // True if town was visited before this session.
        Visited     = 1 << 0,

        // Available, but not visited recently
        NotRecent   = 1 << 1
    }


    [Serializable]
    public class ShopInfo
    {
        [SerializeField]
        private List<ItemId> _staves = new List<ItemId>();

        [SerializeField]
        private List<ItemId> _robes = new List<ItemId>();

        [SerializeField]
        private List<ItemId> _magics = new List<ItemId>();

        [SerializeField]
        private List<ItemId> _useItems = new List<ItemId>();

        [SerializeField]
        private List<ItemId> _globalDlcItems = new List<ItemId>();

        public ItemId[] GetStaves() { return _staves.ToArray(); }
        public ItemId[] GetRobes() { return _robes.ToArray(); }
        public ItemId[] GetMagics() { return _magics.ToArray(); }
        public ItemId[] GetUseItems() { return _useItems.ToArray(); }
        public ItemId[] GetDlcItems() { return _globalDlcItems.ToArray(); }

        public void AddStaff(ItemId staff) { _staves.Add(staff); }
        public void AddRobe(ItemId robe) { _robes.Add(robe); }
        public void AddMagic(ItemId magic) { _magics.Add(magic); }
        public void AddUseItem(ItemId item) { _useItems.Add(item); }
        public void AddDlcItem(ItemId item) { _globalDlcItems.Add(item); }

        private static void MergeList(List<ItemId> a, List<ItemId> b)
        {
            foreach (ItemId item in b)
            {
                if (!a.Contains(item))
                    a.Add(item);
            }
        }

        public void Merge(ShopInfo other)
        {
            MergeList(_staves, other._staves);
            MergeList(_robes, other._robes);
            MergeList(_magics, other._magics);
            MergeList(_useItems, other._useItems);
            MergeList(_globalDlcItems, other._globalDlcItems);
        }
    }

    [SerializeField]
    private ShopInfo _shop = null;

    [SerializeField]
    [HideInInspector]
    private string _lastName = null;

    // Network id if set, else -1
    
    [SerializeField]
    [HideInInspector]
    private int _networkIndex = -1;
    public int NetworkIndex { get { return _networkIndex; } }

    [HideInInspector]
    [SerializeField]
    private string _permaId = null;


    public string TownName { get { return name; } }
    public string PermaId { get { return _permaId; } }
    public ShopInfo Shop { get { return _shop; } }

    private ItemState itemState = ItemState.Unlocked;
    public ItemState State { get { return itemState; } set { itemState = value; } }

    //------------------------------------------
    //Start Unity Editor
#if UNITY_EDITOR
    public void SaveEditorShopInfo()
    {
        if (_shop == null)
            _shop = new ShopInfo();
    }
#endif
    //End Unity Editor
    //------------------------------------------

    public int GetChecksum()
    {
        return name.GetHashCode();
    }
}
