using UnityEngine;

/// <summary>
/// The item shop window. It lists the items of a shop (staves, robes, magicks, use items and
/// the store's items) in tabs; items are bought with gold after an ItemConfirmBox, store items
/// with real money through an ItemDlcConfirmBox and Services.MoneyStore.
/// </summary>
public class ItemShop : MonoBehaviour
{
    public delegate void DeactivateFunc();

    /// <summary>
    /// Called when the window is closed.
    /// </summary>
    public event DeactivateFunc OnDeactivate;

    private const int StoreTab = 4;

    [SerializeField]
    private AnimationActivator _window;

    // One per tab: staves, robes, magicks, use items, store items.
    [SerializeField]
    private GameObject[] _tabs = new GameObject[0];

    [SerializeField]
    private UIGrid _itemList;

    [SerializeField]
    private GameObject _itemPrototype;

    [SerializeField]
    private ConfigText _itemName;

    [SerializeField]
    private ConfigText _itemDescription;

    [SerializeField]
    private ConfigText _itemCost;

    [SerializeField]
    private ConfigSprite _itemImage;

    [SerializeField]
    private GameObject _buyButton;

    [SerializeField]
    private UILabel _money;

    [SerializeField]
    private ItemConfirmBox _confirmBox;

    [SerializeField]
    private ItemDlcConfirmBox _dlcConfirmBox;

    private TownId.ShopInfo shopInfo;
    private int currentTab;
    private ItemId selected;
    private IStore store;

    public static ItemShop GetShop(ItemShop prefab)
    {
        ItemShop shop = Services.GuiRoot.AttachPrefab<ItemShop>(prefab, GUIRoot.Anchor.Center);
        NGUITools.SetActive(shop._window.gameObject, false);
        return shop;
    }

    public bool Active
    {
        get { return _window.Visible; }
    }

    public void Activate(TownId.ShopInfo shop, ItemId forItem)
    {
        shopInfo = shop ?? new TownId.ShopInfo();

        Services.PushBackAction(Deactivate);
        NGUITools.SetActive(_window.gameObject, true);
        _window.PlayIn();

        if (store == null && Services.MoneyStore != null)
        {
            store = Services.MoneyStore;
            store.PurchaseEvent += StorePurchaseDone;
        }

        int tab = 0;
        if (forItem != null)
        {
            for (int i = 0; i < _tabs.Length; i++)
            {
                if (System.Array.IndexOf(GetItems(i), forItem) >= 0)
                {
                    tab = i;
                    break;
                }
            }
        }
        SwitchToTab(tab, forItem);
    }

    public void Deactivate()
    {
        Services.PopBackAction(Deactivate);
        if (_confirmBox != null && _confirmBox.gameObject.active)
        {
            _confirmBox.Deactivate();
        }
        if (_dlcConfirmBox != null && _dlcConfirmBox.gameObject.active)
        {
            _dlcConfirmBox.Deactivate();
        }
        StopListening();
        _window.PlayOut();

        if (OnDeactivate != null)
        {
            OnDeactivate();
        }
    }

    private void OnDestroy()
    {
        StopListening();
        Services.PopBackAction(Deactivate);
    }

    private void StopListening()
    {
        if (store != null)
        {
            store.PurchaseEvent -= StorePurchaseDone;
            store = null;
        }
    }

    private ItemId[] GetItems(int tab)
    {
        if (shopInfo == null)
        {
            return new ItemId[0];
        }

        switch (tab)
        {
            case 0: return shopInfo.GetStaves();
            case 1: return shopInfo.GetRobes();
            case 2: return shopInfo.GetMagics();
            case 3: return shopInfo.GetUseItems();
            case StoreTab: return shopInfo.GetDlcItems();
        }
        return new ItemId[0];
    }

    private bool IsStoreItem(ItemId item)
    {
        return shopInfo != null && System.Array.IndexOf(shopInfo.GetDlcItems(), item) >= 0;
    }

    private static bool IsOwned(ItemId item)
    {
        return !item.IsConsumable && Services.LocalProfile.IsUnlocked(item);
    }

    private string GetCostText(ItemId item)
    {
        if (IsStoreItem(item))
        {
            string price;
            if (Services.MoneyStore != null && Services.MoneyStore.GetLocalisedItemPrice(item, out price))
            {
                return price;
            }
            return string.Empty;
        }
        return item.Cost.ToString(Services.PresentationCulture);
    }

    private void SwitchToTab(int tab, ItemId selectItem)
    {
        currentTab = tab;
        for (int i = 0; i < _tabs.Length; i++)
        {
            UILabel text = _tabs[i].GetComponentInChildren<UILabel>();
            if (text != null)
            {
                text.color = (i == tab) ? Color.white : Color.gray;
            }
        }

        ItemId[] items = GetItems(tab);
        SetupList(items);
        UpdateMoney();

        if (selectItem == null && items.Length > 0)
        {
            selectItem = items[0];
        }
        Select(selectItem);
    }

    private void SetupList(ItemId[] items)
    {
        Utility.GUIResetList(_itemList.transform);

        foreach (ItemId item in items)
        {
            GameObject listItem = Utility.GUIGetNextListItemObject(_itemList.transform, _itemPrototype);

            foreach (ConfigText text in listItem.GetComponentsInChildren<ConfigText>())
            {
                if (text.name == "Name")
                {
                    text.String = item.ItemName;
                }
                else if (text.name == "Cost")
                {
                    text.RealString = GetCostText(item);
                }
            }

            ConfigSprite sprite = listItem.GetComponentInChildren<ConfigSprite>();
            if (sprite != null)
            {
                sprite.Sprite = item.Image;
            }

            UICheckbox owned = listItem.GetComponentInChildren<UICheckbox>();
            if (owned != null)
            {
                owned.isChecked = IsOwned(item);
            }

            ItemId listedItem = item;
            UIEventListener.Add(listItem).onClick = (GameObject obj) =>
            {
                Select(listedItem);
            };
        }

        _itemList.Reposition();
    }

    private void Select(ItemId item)
    {
        selected = item;
        if (item == null)
        {
            _itemName.String = string.Empty;
            _itemDescription.String = string.Empty;
            _itemCost.RealString = string.Empty;
            NGUITools.SetActive(_buyButton, false);
            return;
        }

        _itemName.String = item.ItemName;
        _itemDescription.String = item.ItemDesc;
        _itemCost.RealString = GetCostText(item);
        if (_itemImage != null)
        {
            _itemImage.Sprite = item.Image;
        }
        NGUITools.SetActive(_buyButton, !IsOwned(item));
    }

    private void UpdateMoney()
    {
        if (_money != null)
        {
            _money.text = Services.LocalProfile.Money.ToString(Services.PresentationCulture);
        }
    }

    private void GUI_Buy()
    {
        ItemId item = selected;
        if (item == null || IsOwned(item))
        {
            return;
        }

        if (IsStoreItem(item))
        {
            if (Services.MoneyStore == null)
            {
                Services.MessageHandler.ShowMessage(Services.TextFetcher.Fetch("store_failed"));
                return;
            }
            _dlcConfirmBox.OnClick = () => Services.MoneyStore.BuyItem(item);
            _dlcConfirmBox.Activate(item);
        }
        else if (Services.LocalProfile.Money < item.Cost)
        {
            Services.MessageHandler.ShowMessage(Services.TextFetcher.Fetch("shop_nomoney"));
        }
        else
        {
            _confirmBox.OnClick = () => BuyWithGold(item);
            _confirmBox.Activate(item);
        }
    }

    private void BuyWithGold(ItemId item)
    {
        IProfile profile = Services.LocalProfile;
        if (profile.Money < item.Cost || IsOwned(item))
        {
            return;
        }

        profile.Money -= item.Cost;
        GiveItem(item);
    }

    private void StorePurchaseDone(ItemId item, StoreError error)
    {
        if (error == StoreError.NoError)
        {
            if (item != null && IsStoreItem(item))
            {
                GiveItem(item);
            }
        }
        else if (error != StoreError.Cancelled)
        {
            Services.MessageHandler.ShowMessage(Services.TextFetcher.Fetch("store_failed"));
        }
    }

    private void GiveItem(ItemId item)
    {
        IProfile profile = Services.LocalProfile;
        if (item.IsConsumable)
        {
            profile.AddConsumable(item, 1);
        }
        else
        {
            profile.UnlockItem(item);
        }

        // A set also brings a number of each consumable in it.
        ItemIdSet set = item as ItemIdSet;
        if (set != null && set.GetItemsToUnlock() != null)
        {
            foreach (ItemId setItem in set.GetItemsToUnlock())
            {
                if (setItem.IsConsumable)
                {
                    profile.AddConsumable(setItem, set.GetConsumableCount(setItem));
                }
            }
        }

        profile.Save();
        SwitchToTab(currentTab, item);
    }

    private void GUI_Close()
    {
        Deactivate();
    }

    private void GUI_SwitchToTab1()
    {
        SwitchToTab(0, null);
    }

    private void GUI_SwitchToTab2()
    {
        SwitchToTab(1, null);
    }

    private void GUI_SwitchToTab3()
    {
        SwitchToTab(2, null);
    }

    private void GUI_SwitchToTab4()
    {
        SwitchToTab(3, null);
    }

    private void GUI_SwitchToTab5()
    {
        SwitchToTab(StoreTab, null);
    }
}
