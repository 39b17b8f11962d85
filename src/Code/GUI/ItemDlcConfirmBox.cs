/*
 * Fills a confirmation dialog with an item's name, localised price and image. For item sets, it
 * also fills a grid with one row per item the set unlocks. Activate(ItemId) is the entry point: it
 * calls the base Activate, then sets the fields. SetupSetList then calls SetupItemInfo once for
 * each unlocked item.
 */
using System;
using UnityEngine;

public class ItemDlcConfirmBox : ConfirmBoxGui
{
    [SerializeField]
    private ConfigText _itemName;

    [SerializeField]
    private ConfigText _itemCost;

    [SerializeField]
    private ConfigSprite _itemImage;

    [SerializeField]
    private UIGrid _unlockItems;

    [SerializeField]
    private GameObject _itemListProto;

    /// <summary>
    /// Looks up optional children by name, and skips any that is missing, so a row prototype may
    /// leave some of them out.
    /// </summary>
    private void SetupItemInfo(GameObject itemInfo, ItemIdSet set, ItemId item)
    {
        Transform name = itemInfo.transform.Find("Name");
        Transform image = itemInfo.transform.Find("Pic");
        Transform count = itemInfo.transform.Find("Count");
        Transform desc = itemInfo.transform.Find("Desc");

        if (name != null)
        {
            ConfigText text = name.GetComponent<ConfigText>();
            text.String = item.ItemName;
        }
        if (desc != null)
        {
            ConfigText text = desc.GetComponent<ConfigText>();
            text.String = item.ItemStatsDesc;
        }
        if (image != null)
        {
            ConfigSprite sprite = image.GetComponent<ConfigSprite>();
            sprite.Sprite = item.Image;
        }

        if (count != null)
        {
            // Only consumables show a count, taken from the set; for other items the count child
            // is hidden.
            if (item.IsConsumable)
            {
                ConfigText text = count.GetComponent<ConfigText>();
                text.RealString = set.GetConsumableCount(item).ToString(Services.PresentationCulture);
            }
            else
            {
                NGUITools.SetActive(count.gameObject, false);
            }
        }
    }

    private void SetupSetList(ItemIdSet itemSet)
    {
        NGUITools.SetActive(_unlockItems.gameObject, true);
        Transform list = _unlockItems.transform;
        Utility.GUIResetList(list);
        
        foreach (ItemId item in itemSet.GetItemsToUnlock())
        {
            GameObject obj = Utility.GUIGetNextListItemObject(list, _itemListProto);
            SetupItemInfo(obj, itemSet, item);
        }
        // Runs after every row is added, so the grid lays out the full list at once.
        _unlockItems.Reposition();
        
    }
    
    public void Activate(ItemId item)
    {
        Activate();

        _itemName.String = item.ItemName;
        string priceText;
        // If no localised price is found, the cost label is hidden rather than left with its
        // earlier text.
        if (Services.MoneyStore.GetLocalisedItemPrice(item, out priceText))
        {
            NGUITools.SetActive(_itemCost.gameObject, true);
            _itemCost.RealString = priceText;
        }
        else
        {
            NGUITools.SetActive(_itemCost.gameObject, false);
        }
        _itemImage.Sprite = item.Image;

        if(item is ItemIdSet)
        {
            SetupSetList((ItemIdSet)item);
        }
        else
        {
            // Items that are not sets hide the grid, so rows from an earlier set are not shown.
            NGUITools.SetActive(_unlockItems.gameObject, false);
        }
    }
}
