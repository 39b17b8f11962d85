using System;
using UnityEngine;

/// <summary>
/// An gui that shows gained rewards (items, spells etc) after a level.
/// </summary>
public class EndScreenReward : MonoBehaviour
{
    [SerializeField]
    private ConfigText _label;

    [SerializeField]
    private ConfigSprite _icon;

    [SerializeField]
    private ConfigSprite[] _elements;

    [SerializeField]
    private UIGrid _elementsHolder;
    

    private bool showElements;
    private int elementsToHide;

    /// <summary>
    /// Activates this reward and plays its animation.
    /// </summary>
    public void Activate()
    {
        NGUITools.SetActive(gameObject, true);

        if (showElements)
        {
            for (int i = 0; i < _elements.Length; ++i)
            {
                if (elementsToHide <= i)
                {
                    _elements[i].gameObject.active = false;
                }
            }
        }
        else
        {
            NGUITools.SetActive(_elementsHolder.gameObject, false);
        }

        animation.Play();
    }

    /// <summary>
    /// Sets the item displayed by this EndScreenReward.
    /// </summary>
    /// <param name="item">The item to display.</param>
    public void SetItem(ItemId item)
    {
        _label.String = item.ItemName;
        _icon.Sprite = item.Image;


        if (item is ItemIdMagic)
        {
            SetMagick((ItemIdMagic)item);
            showElements = true;
        }
        else
        {
            NGUITools.SetActive(_elementsHolder.gameObject, false);
            showElements = false;
        }
    }

    /// <summary>
    /// Sets the reward to be of type Magick.
    /// </summary>
    /// <param name="magick">The magick to display.</param>
    private void SetMagick(ItemIdMagic magick)
    {
        int numElements = magick.NumElements;

        elementsToHide = numElements;

        for (int i = 0; i < numElements; ++i)
        {
            _elements[i].Sprite = "Orb" + magick.GetElement(i).ToString();
        }

        for (int i = 0; i < _elements.Length - numElements; ++i)
        {
            _elements[numElements + i].gameObject.active = false;
        }

        _elementsHolder.Reposition();
    }
}
