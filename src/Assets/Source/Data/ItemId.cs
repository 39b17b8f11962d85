using UnityEngine;

/// <summary>
/// An item of the game: a magic, a piece of equipment, a use item, an enemy in the bestiary, a set... The asset's
/// name is its id; its texts (name, description, stats) are text ids made from it, as for scenes.
/// The state and the number of a consumable the player has are kept here while the game runs (the profile saves them).
/// </summary>
[PersistentScriptableObject]
public abstract class ItemId : ScriptableObject
{
    [System.Flags]
    public enum ItemState
    {
        Unlocked = 0
    }

    [SerializeField]
    private string _image = string.Empty;

    [SerializeField]
    private int _cost;

    [SerializeField]
    private bool _consumable;

    [SerializeField]
    private bool _dlcBuyable;

    /// <summary>The item's name in the Paradox store, for real-money items.</summary>
    [SerializeField]
    private string _dlcStoreNamePdx = string.Empty;

    private ItemState itemState = ItemState.Unlocked;
    private int consumeCount;

    /// <summary>The item's id: the asset name, as the database looks items up.</summary>
    public string Id
    {
        get { return name; }
    }

    /// <summary>The id folded with the database's perma-id keys, as the profile stores it.</summary>
    public string PermaId
    {
        get { return Services.StaticDatabase.GetPermaIdForItem(this); }
    }

    public string ItemName
    {
        get { return name + "_name"; }
    }

    public string ItemDesc
    {
        get { return name + "_info"; }
    }

    public string ItemStatsDesc
    {
        get { return name + "_stats"; }
    }

    /// <summary>The name of the item's sprite.</summary>
    public string Image
    {
        get { return _image; }
    }

    /// <summary>The price in gold.</summary>
    public int Cost
    {
        get { return _cost; }
    }

    public bool IsConsumable
    {
        get { return _consumable; }
    }

    /// <summary>How many of a consumable the player has.</summary>
    public int ConsumeCount
    {
        get { return consumeCount; }
        set { consumeCount = value; }
    }

    public ItemState State
    {
        get { return itemState; }
        set { itemState = value; }
    }

    public bool DlcBuyable
    {
        get { return _dlcBuyable; }
    }

    public string DlcStoreNamePdx
    {
        get { return _dlcStoreNamePdx; }
    }

    public int GetChecksum()
    {
        return name.GetHashCode();
    }
}
