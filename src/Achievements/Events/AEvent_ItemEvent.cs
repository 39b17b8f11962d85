using UnityEngine;

[AddComponentMenu("iMagicka/Acheivements/Events/Item event")]
public class AEvent_ItemEvent : AchievementEventSimple
{
    [SerializeField]
    private ItemId[] _items;
    [SerializeField]
    private ItemType _itemType;
    [SerializeField]
    private int _eventId = -1;

    public enum ItemType
    {
        Any,
        Robe,
        Staff,
        Familiar,
        UseItem
    }

    private void OnRawEvent(int id, params object[] args)
    {
        if (_eventId == -1 || id == _eventId)
        {
            bool send = false;
            if (args.Length > 0 && args[0] is ItemId)
            {
                ItemId item = (ItemId)args[0];
                if (_items == null || _items.Length == 0)
                {
                    ItemIdEquip equip = item as ItemIdEquip;
                    if (_itemType == ItemType.Any)
                    {
                        send = true;
                    }
                    else if (_itemType == ItemType.Familiar)
                    {
                        send = equip != null && equip.ItemPrefab.Type == EquipableItem.ItemType.Familiar;
                    }
                    else if (_itemType == ItemType.Robe)
                    {
                        send = equip != null && equip.ItemPrefab.Type == EquipableItem.ItemType.Robe;
                    }
                    else if (_itemType == ItemType.Staff)
                    {
                        send = equip != null && equip.ItemPrefab.Type == EquipableItem.ItemType.Staff;
                    }
                    else if (_itemType == ItemType.UseItem)
                    {
                        send = item is ItemIdUse;
                    }
                }
                else
                {
                    bool hasMatch = false;
                    foreach (var i in _items)
                    {
                        if (i == item)
                        {
                            hasMatch = true;
                            break;
                        }
                    }
                    send = hasMatch;
                }
            }

            if (send)
            {
                SendUnlocked();
            }
        }
    }

    private void SceneLoaded(SceneId scene)
    {
        if (Services.LevelManager.LevelData != null)
            Services.LevelManager.LevelData.OnRaw += OnRawEvent;
    }

    protected override bool DoEnable()
    {
        Services.SceneLoaded += SceneLoaded;
        if (Services.CurrentScene != null)
        {
            SceneLoaded(Services.CurrentScene);
        }
        return true;
    }

    protected override void DoDisable(bool fromParent)
    {
        Services.SceneLoaded -= SceneLoaded;
        if (Services.LevelManager.LevelData != null)
        {
            Services.LevelManager.LevelData.OnRaw -= OnRawEvent;
        }
    }
}
