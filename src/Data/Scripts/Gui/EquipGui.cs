using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Controls the equip window for a player. This includes Wands, Shields and Robes.
/// </summary>
public class EquipGui : MonoBehaviour
{
    private Dictionary<ItemId, GameObject> allListItems = new Dictionary<ItemId, GameObject>();

    /// <summary>
    /// Signature of VoidFunc
    /// </summary>
    public delegate void VoidFunc();

    /// <summary>
    /// Called when this Equip window is closed.
    /// </summary>
    public event VoidFunc OnClose;

    [SerializeField]
    private AnimationActivator _window;

    [SerializeField]
    private WizardPreview _wizardPreview;

    [SerializeField]
    private UIGrid _itemListTable;
    [SerializeField]
    private GameObject _itemPrototype;
    [SerializeField]
    private ConfigText _itemDescription;
    [SerializeField]
    private ConfigText _itemName;

    [SerializeField]
    private GameObject[] _tabs;

    [SerializeField]
    private EquipableItem.ItemType[] _tabTypes;

    private UIDragPanelContents panelDrag;

    private UILabel[] tabTexts;
    private bool[] activeTabs;
    private bool hasChanged;

    /// <summary>
    /// Gets all items of the specific <see cref="EquipableItem.ItemType"/>.
    /// </summary>
    /// <param name="type">The type to filter by.</param>
    /// <returns>A list of all the items of the filtered type.</returns>
    private List<ItemId> GetFilteredItemList(EquipableItem.ItemType type)
    {
        var allUnlocked = Services.LocalProfile.GetAllUnlockedItems();

        var retList = new List<ItemId>();

        foreach (var item in allUnlocked)
        {
            if (item is ItemIdEquip)
            {
                ItemIdEquip tItem = (ItemIdEquip)item;

                if (tItem.ItemPrefab.Type == type)
                {
                    retList.Add(item);
                }
            }
            else if (type == EquipableItem.ItemType.Item)
            {
                if (item is ItemIdUse)
                {
                    retList.Add(item);
                }
            }

        }

        return retList;
    }

    /// <summary>
    /// Gets the index of the equipment tab for the specified item type.
    /// </summary>
    /// <param name="type">The type to lookup.</param>
    /// <returns>The index of the equipment tab for the specified item type if found; Otherwise -1.</returns>
    private int GetTabIndexForType(EquipableItem.ItemType type)
    {
        for (int i = 0; i < _tabTypes.Length; ++i)
        {
            if (_tabTypes[i] == type)
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// Switches to equipment tab.
    /// </summary>
    /// <param name="tab">The zero based index of the tab to switch to.</param>
    private void SwitchToTab(int tab)
    {
        foreach (var gui in tabTexts)
        {
            gui.color = Color.gray;
        }

        tabTexts[tab].color = Color.white;

        ItemId[] allList = GetFilteredItemList(_tabTypes[tab]).ToArray();
        SetupList(allList);


        var activaList = ((IPeerProfile)Services.LocalProfile).GetActiveEquips();

        foreach (var item in allList)
        {
            if (item is ItemIdEquip)
            {
                var tItem = (ItemIdEquip)item;
                foreach (var active in activaList)
                {
                    if (active == tItem)
                    {
                        ActivateItem(active, false);
                        return;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Called from GUI. Switches to the first equipment tab.
    /// </summary>
    private void GUI_SwitchToTab1()
    {
        SwitchToTab(0);
    }
    /// <summary>
    /// Called from GUI. Switches to the second equipment tab.
    /// </summary>
    private void GUI_SwitchToTab2()
    {
        SwitchToTab(1);
    }
    /// <summary>
    /// Called from GUI. Switches to the third equipment tab.
    /// </summary>
    private void GUI_SwitchToTab3()
    {
        SwitchToTab(2);
    }
    /// <summary>
    /// Called from GUI. Switches to the fourth equipment tab.
    /// </summary>
    private void GUI_SwitchToTab4()
    {
        SwitchToTab(3);
    }

    /// <summary>
    /// Activates the specified item.
    /// </summary>
    /// <param name="item">The item to activate.</param>
    /// <param name="withScroll">if set to <c>true</c> if will animate a scroll effect to show the activate item.</param>
    private void ActivateItem(ItemId item, bool withScroll = false)
    {
        _itemDescription.String = item.ItemDesc;
        if (_itemName != null)
        {
            _itemName.String = item.ItemName;
        }
        
        if (item is ItemIdEquip)
        {
            var tItem = (ItemIdEquip)item;
            if (!((IPeerProfile)Services.LocalProfile).IsEquipActive(tItem.ItemPrefab.Type, tItem))
            {
                _wizardPreview.ReplaceItem(tItem.ItemPrefab.Type, tItem.ItemPrefab);
                Services.LocalProfile.ReplaceEquip(tItem.ItemPrefab.Type, tItem);
                hasChanged = true;
            }
        }
        else if (item is ItemIdUse)
        {
            Services.LocalProfile.ActivateUseItem((ItemIdUse)item);
            hasChanged = true;
        }

        GameObject activeItemObj;
        if (allListItems.TryGetValue(item, out activeItemObj))
        {
            var check = activeItemObj.GetComponentInChildren<UICheckbox>();

            if (check != null)
            {
                check.isChecked = true;
            }

            if (withScroll)
            {
                var pos = activeItemObj.transform.localPosition;
                
                pos.x = pos.z = 0;
                pos.y = -activeItemObj.transform.localPosition.y;

                panelDrag.SetRelativePosition(pos);
            }
        }
    }

    /// <summary>
    /// Resets and then re-sets-up of the drag GUI for items.
    /// </summary>
    /// <param name="items">A list of the items to show in the drag list GUI.</param>
    private void SetupList(ItemId[] items)
    {
        _itemDescription.String = string.Empty;

        Utility.GUIResetList(_itemListTable.transform);
        allListItems.Clear();

        if (items != null && items.Length > 0)
        {
            int tabIndex = 0;

            foreach (var item in items)
            {
                GameObject listItem = Utility.GUIGetNextListItemObject(_itemListTable.transform, _itemPrototype);
                ConfigText name = null;


                var sprite = listItem.GetComponentInChildren<ConfigSprite>();
                ConfigText[] texts = listItem.GetComponentsInChildren<ConfigText>();

                foreach (var text in texts)
                {
                    if (text.name == "Name")
                    {
                        name = text;
                    }
                }

                if (name != null)
                {
                    name.String = item.ItemName;
                }

                sprite.Sprite = item.Image;
                var toggle = listItem.GetComponentInChildren<UICheckbox>();
                if (toggle != null)
                {
                    toggle.isChecked = false;
                }

                var tItem = item;
                UIEventListener.Add(listItem.gameObject).onClick = (GameObject obj) =>
                {
                    ActivateItem(tItem);
                };

                allListItems.Add(item, listItem);

                ++tabIndex;
            }
        }

        panelDrag.ResetPosition();
        _itemListTable.Reposition();
    }

    /// <summary>
    /// Invoked when the GameObject is created.
    /// </summary>
    private void Awake()
    {
        panelDrag = _itemListTable.gameObject.GetComponent<UIDragPanelContents>();

        activeTabs = new bool[_tabs.Length];
        tabTexts = new UILabel[_tabs.Length];

        for (int i = 0; i < _tabs.Length; ++i)
        {
            tabTexts[i] = _tabs[i].GetComponentInChildren<UILabel>();
            activeTabs[i] = true;
        }

        _window.OnAnimationDone += WindowDone;
    }

    /// <summary>
    /// Invoked when the GameObject is destroyed.
    /// </summary>
    private void OnDestroy()
    {
        _window.OnAnimationDone -= WindowDone;
        Services.PopBackAction(Deactivate);
    }

    /// <summary>
    /// Deactivates all tabs.
    /// </summary>
    public void DeactivateTabs()
    {
        for (int i = 0; i < activeTabs.Length; ++i)
        {
            activeTabs[i] = false;
            NGUITools.SetActive(_tabs[i], false);
        }
    }

    /// <summary>
    /// Activates tab.
    /// </summary>
    /// <param name="tab">The zero based index to activate.</param>
    /// <param name="type">The <see cref="EquipableItem.ItemType"/> tab.</param>
    /// <param name="name">The displayed title of the tab.</param>
    public void ActivateTab(int tab, EquipableItem.ItemType type, string name)
    {
        activeTabs[tab] = true;
        _tabTypes[tab] = type;
        NGUITools.SetActive(_tabs[tab], true);
        tabTexts[tab].text = Services.TextFetcher.Fetch(name);
    }

    /// <summary>
    /// Hides the wizard preview from the specified <see cref="EquipableItem.ItemType"/> equipment.
    /// </summary>
    /// <param name="type">Type type.</param>
    public void HideItemTypeFromPreview(EquipableItem.ItemType type)
    {
        _wizardPreview.HideItem(type);
    }

    /// <summary>
    /// Window of this instance is done.
    /// </summary>
    /// <param name="playedIn">if set to <c>true</c> the window has been played in.</param>
    public void WindowDone(bool playedIn)
    {
        if (playedIn)
        {
            int localId = -1;

            if (Services.NetworkManager.NetworkInUse)
            {
                localId = Services.LocalWizardIndex;
            }

            _wizardPreview.ApplyEquips(((IPeerProfile)Services.LocalProfile).GetActiveEquips(), localId, false);
        }
    }

    /// <summary>
    /// Activates this instance, optional parameter to show a specific item in the list of all available item.
    /// </summary>
    /// <param name="forItem">The item the GUI should be centered on once opened.</param>
    public void Activate(ItemId forItem = null)
    {
        Services.PushBackAction(Deactivate);
        NGUITools.SetActive(_window.gameObject, true);
        _window.PlayIn();

        _wizardPreview.Hide();

        for (int i = 0; i < activeTabs.Length; ++i)
        {
            if (!activeTabs[i])
            {
                NGUITools.SetActive(_tabs[i], false);
            }
        }

        hasChanged = false;

        if (forItem != null)
        {
            EquipableItem.ItemType type = EquipableItem.ItemType.Dummy;
            if (forItem is ItemIdEquip)
            {
                type = ((ItemIdEquip)forItem).ItemPrefab.Type;
            }
            else if (forItem is ItemIdUse)
            {
                type = EquipableItem.ItemType.Item;
            }

            int tab = GetTabIndexForType(type);

            if (tab >= 0)
            {
                SwitchToTab(tab);
                ActivateItem(forItem, true);
                return;
            }
        }

        SwitchToTab(0);
    }

    /// <summary>
    /// Deactivates this instance.
    /// </summary>
    public void Deactivate()
    {
        _window.PlayOut();
        _wizardPreview.Hide();

        Services.PopBackAction(Deactivate);

        if (OnClose != null)
        {
            OnClose();
        }
    }

    /// <summary>
    /// Gets a value indicating whether this instance is active.
    /// </summary>
    /// <value>
    ///   <c>true</c> if active; otherwise, <c>false</c>.
    /// </value>
    public bool Active
    {
        get { return _window.Visible; }
    }

    /// <summary>
    /// Gets a value indicating whether this instance has changed.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance has changed; otherwise, <c>false</c>.
    /// </value>
    public bool HasChanged
    {
        get { return hasChanged; }
    }
}
