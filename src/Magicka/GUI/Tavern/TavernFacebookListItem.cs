/*
 * Shows one buddy, or a random debug label, as an entry in a TavernUserList scroll panel. SetInfo
 * or SetDebugInfo binds the parent, the label and the drag panel, and the Parent setter moves the
 * child widgets from the old panel to the new one. The component starts disabled. A click enables
 * it and calls onClickFunc, and the next FixedUpdate reports the buddy to parent.ItemActivated and
 * disables the component again.
 */
using System;
using UnityEngine;
using MagickaServer.Client.Interfaces;

public class TavernFacebookListItem : MonoBehaviour
{
    #region Delegate functions

    public delegate void OnClickFunc();

    #endregion

    #region Inspector variables

    [SerializeField]
    UILabel _label = null;

    [SerializeField]
    UIDragPanelContents _dragPanel = null;

    #endregion

    #region Public Variables
    
    public OnClickFunc onClickFunc;

    #endregion
    
    #region Private variables

    IBuddy buddy;

    bool isChecked = false;
    TavernUserList parent;
    #endregion

    #region Public properties

    public IBuddy Buddy
    {
        get { return buddy; }
    }

    /// <summary>
    /// The setter removes the widgets from the current panel before swapping, so that panel stops
    /// holding them. The value must not be null, because its Panel is read.
    /// </summary>
    public TavernUserList Parent
    {
        get
        {
            return parent;
        }
        set
        {
            UIWidget[] widgets = GetComponentsInChildren<UIWidget>();
            foreach(UIWidget widget in widgets)
            {
                _dragPanel.panel.RemoveWidget(widget);
            }
            parent = value;
            _dragPanel.panel = parent.Panel;
            foreach(UIWidget widget in widgets)
            {
                _dragPanel.panel.AddWidget(widget);
            }
        }
    }

    #endregion

    #region Public methods

    /// <summary>
    /// Unlike the Parent setter, this only repoints the drag panel and does not move the existing
    /// widgets between panels.
    /// </summary>
    public void SetInfo(TavernUserList parent, IBuddy buddy)
    {
        this.parent = parent;
        this.buddy = buddy;
        this._label.text = buddy.Nick;
        _dragPanel.panel = parent.Panel;
    }

    /// <summary>
    /// Builds a string of len characters chosen at random from a fixed set. A len of zero or less
    /// gives an empty string.
    /// </summary>
    static string RandomString(int len)
    {
        const string chars = "0123456789abcdefghijklmnopqrstuvwxyzåäöABCDEFGHIJKLMNOPQRSTUVWXYZÅÄÖ";
        string result = String.Empty;

        while (len-- > 0)
        {
            result += chars[UnityEngine.Random.Range(0, chars.Length)];
        }

        return result;
    }

    /// <summary>
    /// Random.Range with integers excludes its upper bound, so labels are 4 to 11 characters long.
    /// The buddy stays null, so clicks never reach ItemActivated.
    /// </summary>
    public void SetDebugInfo(TavernUserList parent)
    {
        this.parent = parent;
        this._label.text = RandomString(UnityEngine.Random.Range(4, 12));
        _dragPanel.panel = parent.Panel;
    }
    #endregion

    #region Private methods

    /// <summary>
    /// Disabling here keeps FixedUpdate from running until a click.
    /// </summary>
    void Awake()
    {
        enabled = false;
    }

    void OnClick()
    {
        isChecked = true;
        enabled = true;
        if (onClickFunc != null)
            onClickFunc();
    }

    /// <summary>
    /// Disables itself after a single step, so each click produces at most one ItemActivated call.
    /// </summary>
    void FixedUpdate()
    {
        if (isChecked && buddy != null)
        {
            parent.ItemActivated(buddy);
        }

        enabled = false;
    }


    #endregion
}
