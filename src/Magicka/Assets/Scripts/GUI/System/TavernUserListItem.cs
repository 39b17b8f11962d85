/*
 * Serves as one row of a tavern user list for a single buddy. SetInfo stores the parent list and
 * the buddy, shows the new marker from IsNew, fills the label, and points the drag panel at the
 * parent's panel. A Facebook friend's nick gets a color prefix and a closing "[-]". A click sets a
 * flag and enables the component, so the next FixedUpdate passes the buddy to the parent's
 * ItemActivated and then disables it again. SetDebugInfo fills the label with random text and does
 * not set the buddy.
 */
using System;
using MagickaServer.Client;
using MagickaServer.Client.Interfaces;
using MagickaServerUtil;
using UnityEngine;

public class TavernUserListItem : MonoBehaviour
{
    [SerializeField]
    private UILabel _label;
    [SerializeField]
    private UIDragPanelContents _dragPanel;
    [SerializeField]
    private UISprite _newSprite;

    private IBuddy buddy = null;
    private bool isChecked = false;
    private TavernUserList parent = null;

    public IBuddy Buddy { get { return buddy; } }

    public TavernUserList Parent
    {
        get { return parent; }
        set
        {
            // Widgets are taken off the old panel before the switch and added to the new one, so
            // each widget stays registered only with the panel that draws it.
            UIWidget[] widgets = GetComponentsInChildren<UIWidget>();
            foreach (UIWidget widget in widgets)
            {
                _dragPanel.panel.RemoveWidget(widget);
            }

            parent = value;
            _dragPanel.panel = parent.Panel;

            foreach (UIWidget widget in widgets)
            {
                _dragPanel.panel.AddWidget(widget);
            }
        }
    }

    public bool NewFriend
    {
        get { return _newSprite.enabled; }
        set { _newSprite.enabled = value; }
    }

    void Awake()
    {
        // Starts disabled so FixedUpdate runs only in the physics step after OnClick enables it,
        // which limits each click to one ItemActivated call.
        enabled = false;
    }

    void OnClick()
    {
        isChecked = true;
        enabled = true;
    }
    
	void FixedUpdate()
    {
        if (isChecked && buddy != null)
        {
            parent.ItemActivated(buddy);
        }

        enabled = false;
	}

    public void SetInfo(TavernUserList parent, IBuddy buddy)
    {
        this.parent = parent;
        this.buddy = buddy;
        NewFriend = buddy.IsNew;

        if (buddy.FacebookFriend)
        {
            _label.text = Utility.FacebookColorS + buddy.Nick + "[-]";
        }
        else
        {
            _label.text = buddy.Nick;
        }

        _dragPanel.panel = parent.Panel;
    }

    private static string RandomString(int len)
    {
        // Characters are picked uniformly from this set; the integer Random.Range excludes its
        // upper bound, so the index stays below chars.Length.
        string chars = "0123456789" + "abcdefghijklmnopqrstuvwxyz" + "å" + "ä" + "ö" + "ABCDEFGHIJKLMNOPQRSTUVWXYZ" + "Å" + "Ä" + "Ö";
        string res = string.Empty;

        while(len-- > 0)
        {
            res += chars[UnityEngine.Random.Range(0, chars.Length)];
        }

        return res;
    }

    public void SetDebugInfo(TavernUserList parent)
    {
        this.parent = parent;

        // The integer Range excludes 12, so labels are 4 to 11 characters long.
        _label.text = RandomString(UnityEngine.Random.Range(4, 12));

        _dragPanel.panel = parent.Panel;
    }
}
