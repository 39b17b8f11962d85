/*
 * Fills a confirmation box with an item's name, cost and image, then opens it through the base
 * ConfirmBoxGui Activate. The cost is written as its number's string through RealString.
 */
using System;
using UnityEngine;

public class ItemConfirmBox : ConfirmBoxGui
{
    [SerializeField]
    private ConfigText _itemName;

    [SerializeField]
    private ConfigText _itemCost;

    [SerializeField]
    private ConfigSprite _itemImage;

    public void Activate(ItemId item)
    {
        _itemName.String = item.ItemName;
        _itemCost.RealString = item.Cost.ToString();
        _itemImage.Sprite = item.Image;

        Activate();
    }
}
