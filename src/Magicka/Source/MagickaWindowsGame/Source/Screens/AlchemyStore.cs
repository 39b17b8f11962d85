using System;
using UnityEngine;

/// <summary>
/// The alchemy store window on the world map: gold (ItemIdMoney) bought with real money
/// through Services.MoneyStore. Closing it tells the opener whether the gold changed.
/// </summary>
public class AlchemyStore : MonoBehaviour, IAlchemyStore
{
    [SerializeField]
    private AnimationActivator _window;

    [SerializeField]
    private UIGrid _itemList;

    [SerializeField]
    private GameObject _itemPrototype;

    [SerializeField]
    private ItemIdMoney[] _items = new ItemIdMoney[0];

    [SerializeField]
    private UILabel _money;

    private Action<bool> onClose;
    private bool changed;
    private IStore store;
    private bool buying;

    public static AlchemyStore GetStore(AlchemyStore prefab)
    {
        AlchemyStore alchemyStore = Services.GuiRoot.AttachPrefab<AlchemyStore>(prefab, GUIRoot.Anchor.Center);
        NGUITools.SetActive(alchemyStore._window.gameObject, false);
        return alchemyStore;
    }

    public bool Active
    {
        get { return _window.Visible; }
    }

    public void Activate(Action<bool> onClose)
    {
        this.onClose = onClose;
        changed = false;
        buying = false;

        Services.PushBackAction(Deactivate);
        NGUITools.SetActive(_window.gameObject, true);
        _window.PlayIn();

        if (store == null && Services.MoneyStore != null)
        {
            store = Services.MoneyStore;
            store.PurchaseEvent += PurchaseDone;
        }

        SetupList();
        UpdateMoney();
    }

    public void Deactivate()
    {
        Services.PopBackAction(Deactivate);
        if (!buying)
        {
            StopListening();
        }
        _window.PlayOut();

        Action<bool> callback = onClose;
        onClose = null;
        if (callback != null)
        {
            callback(changed);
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
            store.PurchaseEvent -= PurchaseDone;
            store = null;
        }
    }

    public bool GetCostForItem(ItemId item, out string price)
    {
        if (Services.MoneyStore != null)
        {
            return Services.MoneyStore.GetLocalisedItemPrice(item, out price);
        }
        price = string.Empty;
        return false;
    }

    public void StartBuyItem(ItemId item)
    {
        if (buying || store == null)
        {
            return;
        }
        buying = true;
        store.BuyItem(item);
    }

    private void PurchaseDone(ItemId item, StoreError error)
    {
        if (error == StoreError.InProgress)
        {
            return;
        }
        buying = false;

        ItemIdMoney gold = item as ItemIdMoney;
        if (error == StoreError.NoError)
        {
            if (gold != null && Array.IndexOf(_items, gold) >= 0)
            {
                Services.LocalProfile.Money += gold.Money;
                Services.LocalProfile.Save();
                changed = true;
                UpdateMoney();
            }
        }
        else if (error != StoreError.Cancelled)
        {
            Services.MessageHandler.ShowMessage(Services.TextFetcher.Fetch("store_failed"));
        }
    }

    private void SetupList()
    {
        Utility.GUIResetList(_itemList.transform);

        foreach (ItemIdMoney item in _items)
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
                    string price;
                    bool hasPrice = GetCostForItem(item, out price);
                    text.RealString = price;
                    NGUITools.SetActive(text.gameObject, hasPrice);
                }
            }

            ConfigSprite sprite = listItem.GetComponentInChildren<ConfigSprite>();
            if (sprite != null)
            {
                sprite.Sprite = item.Image;
            }

            ItemIdMoney listedItem = item;
            UIEventListener.Add(listItem).onClick = (GameObject obj) =>
            {
                StartBuyItem(listedItem);
            };
        }

        _itemList.Reposition();
    }

    private void UpdateMoney()
    {
        if (_money != null)
        {
            _money.text = Services.LocalProfile.Money.ToString(Services.PresentationCulture);
        }
    }

    private void GUI_Close()
    {
        Deactivate();
    }
}
