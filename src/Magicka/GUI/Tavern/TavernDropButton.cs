/*
 * Animates a drop target for tavern user list items and raises an event when one is dropped on it.
 * DragHover sets the hover flag from the drag's onHover state, and skips Facebook friends when
 * CanDropFacebookFriendsOn is false. Each FixedUpdate moves the scale toward 1 + _scaling while
 * hovering, or back toward 1 otherwise, and writes it to _scaleTarget. OnDragDrop passes the
 * dropped item to OnItemDropped subscribers and clears the hover state.
 */
using System;
using UnityEngine;
using MagickaServer.Client.Interfaces;

public class TavernDropButton : MonoBehaviour
{
    #region Inspector variables

    [SerializeField]
    GameObject _scaleTarget = null;

    #endregion

    #region Public events
    /// <summary>
    /// Event for when a buddy has been dropped on this button.
    /// </summary>
    public event ItemDropFunc OnItemDropped;
    #endregion

    #region Delegate functions

    public delegate void BuddyFunc(IBuddy buddy);

    public delegate void ItemDropFunc(TavernUserListItem item);

    #endregion

    #region Private variables

    /// <summary>
    /// Written only by DragHover and cleared by OnDragDrop; it sets which way FixedUpdate moves the
    /// scale.
    /// </summary>
    bool hover = false;

    [SerializeField]
    float _scaleSpeed = 2.0f;

    [SerializeField]
    float _scaling = 0.6f;

    /// <summary>
    /// Current uniform scale, kept between 1 and ScaleCeiling.
    /// </summary>
    float scale = 1.0f;

    #endregion

    #region Public properties
    /// <summary>
    /// Flag describing whether Facebook friends can be dropped here.
    /// </summary>
    public bool CanDropFacebookFriendsOn = true;
    #endregion

    #region Private properties

    /// <summary>
    /// With the default _scaling of 0.6 the ceiling is 1.6.
    /// </summary>
    private float ScaleCeiling
    {
        get { return 1.0f + _scaling; }
    }

    #endregion

    #region Private methods
    /// <summary>
    /// Dragged objects without a TavernUserListItem are ignored and the result is left unanswered.
    /// Resetting scale to 1 makes the next FixedUpdate write full size at once instead of shrinking
    /// gradually.
    /// </summary>
    void OnDragDrop(GuiDragDropResults result)
    {
        TavernUserListItem otherItem = result.item.GetComponent<TavernUserListItem>();

        if (otherItem != null)
        {
            result.responded = true;

            if (OnItemDropped != null)
            {
                OnItemDropped(otherItem);
            }

            hover = false;
            scale = 1.0f;
        }
    }

    /// <summary>
    /// Hover stays as it was for objects with no TavernUserListItem or no Buddy.
    /// </summary>
    void DragHover(GuiHoverResults result)
    {
        TavernUserListItem otherItem = result.item.GetComponent<TavernUserListItem>();

        if (otherItem != null && otherItem.Buddy != null)
        {
            if (otherItem.Buddy.FacebookFriend)
            {
                if (CanDropFacebookFriendsOn)
                    hover = result.onHover;
            }
            else
            {
                hover = result.onHover;
            }
        }
    }

    /// <summary>
    /// Example with the defaults and a fixedDeltaTime of 0.02: each step adds 2 × 0.02 = 0.04, so
    /// growing from 1.0 to 1.6 takes 15 steps.
    /// </summary>
    void FixedUpdate()
    {
        if (hover)
        {
            scale += _scaleSpeed * Time.fixedDeltaTime;

            if (scale > ScaleCeiling)
            {
                scale = ScaleCeiling;
            }

            _scaleTarget.transform.localScale = new Vector3(scale, scale, scale);
        }
        else
        {
            scale -= _scaleSpeed * Time.fixedDeltaTime;

            if (scale < 1.0f)
            {
                scale = 1.0f;
            }
            _scaleTarget.transform.localScale = new Vector3(scale, scale, scale);
        }
    }

    #endregion
}
