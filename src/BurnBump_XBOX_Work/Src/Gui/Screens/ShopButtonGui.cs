/*
 * Opens and closes an item shop. The shop is fetched from a prefab the first time it is needed and
 * is destroyed along with this component. Opening from code or by click loads the local profile's
 * total shop info and then raises OnActivate.
 */
using UnityEngine;

public class ShopButtonGui : MonoBehaviour
{
    public delegate void ActivationFunc();

    [SerializeField]
    private ItemShop _shopPrefab;

    private ItemShop shop;
    public event ActivationFunc OnActivate;
    public bool ShopActive { get { return Shop.Active; } }
    public void DeactivateShop()
    {
        Shop.Deactivate();
    }

    public void ActivateShop(ItemId forItem = null)
    {
        Shop.Activate(Services.LocalProfile.GetTotalShopInfo(), forItem);
        if (OnActivate != null) {
            OnActivate();
        }
    }

    /// <summary>
    /// A click toggles the shop: a closed shop opens with no item focused, and an open one closes.
    /// </summary>
    private void GUI_ShopClicked()
    {
        if (!Shop.Active) {
            Shop.Activate(Services.LocalProfile.GetTotalShopInfo(), null);
            if (OnActivate != null) {
                OnActivate();
            }
        }
        else {
            Shop.Deactivate();
        }
    }

    public ItemShop Shop
    {
        get {
            if (shop == null) {
                shop = ItemShop.GetShop(_shopPrefab);
            }
            return shop;
        }
    }

    private void OnDestroy()
    {
        // Reads the backing field rather than Shop, so destroying never creates a shop.
        if (shop != null) {
            Destroy(shop.gameObject);
        }
    }
}
