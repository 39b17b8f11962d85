/*
 * Keeps a text log built from pooled TextListItem children. AddText can split the text into
 * wrapped lines using the prototype item, and each line goes through DoAddText. DoAddText reuses
 * the oldest item once _maxStrings items are held, chooses an alternate-color flag, and lays all
 * items out top to bottom by their measured heights. If the prototype has a UIDragPanelContents,
 * the panel scrolls to the bottom after each add; otherwise the stack is shifted up so the newest
 * line sits at the origin. Update runs each item's fade every frame.
 */
using System.Collections.Generic;
using UnityEngine;

public class TextListGui : MonoBehaviour
{
    [SerializeField]
    private int _maxStrings = 20;
    [SerializeField]
    private TextListItem _itemProto;
    [SerializeField]
    private bool _splitLines = true;

    private List<TextListItem> activeItems = new List<TextListItem>();
    private UIDragPanelContents panelDrag = null;

    void Awake()
    {
        // A missing drag component is the case that switches layout to the move-upwards mode.
        panelDrag = _itemProto.GetComponent<UIDragPanelContents>();
        Utility.GUIResetList(this.transform);
    }

    public void Clear()
    {
        if (panelDrag != null)
        {
            panelDrag.ResetPosition();
        }

        Utility.GUIResetList(this.transform);
        activeItems.Clear();
    }

    private void UpdateTextPositions(bool moveUpwards = false)
    {
        Vector3 pos = Vector3.zero;

        if (moveUpwards)
        {
            // The start height is the sum of every item's height except the newest one. With
            // heights 10, 20, 30 it starts at 30, so items land at 30, 20 and 0, which puts the
            // newest at y 0.
            for (int i = activeItems.Count - 2; i >= 0; --i)
            {
                pos.y += activeItems[i].Bounds.size.y;
            }
        }

        foreach (TextListItem item in activeItems)
        {
            item.transform.localPosition = pos;
            pos.y -= item.Bounds.size.y;
        }
    }

    private TextListItem DoAddText(string text, bool compound = false)
    {
        TextListItem item;

        // When full, the oldest item is taken off the front and added again at the end, so the
        // count never grows past _maxStrings.
        if (activeItems.Count >= _maxStrings)
        {
            item = activeItems[0];
            activeItems.RemoveAt(0);
        }
        else
        {
            item = Utility.GUIGetNextListItemObject(this.transform, _itemProto.gameObject).GetComponent<TextListItem>();
        }

        bool alt = false;

        // Continuation lines keep the previous line's flag while a new message flips it, so whole
        // messages alternate color. The very first item gets false.
        if (activeItems.Count > 0)
        {
            if (compound)
            {
                alt = activeItems[activeItems.Count - 1].IsAlt;
            }
            else
            {
                alt = !activeItems[activeItems.Count - 1].IsAlt;
            }
        }

        item.AssignText(text, alt);

        activeItems.Add(item);

        if (panelDrag != null)
        {
            UpdateTextPositions();

            panelDrag.SendToBottom();
        }
        else
        {
            UpdateTextPositions(true);
        }

        return item;
    }

    public TextListItem AddText(string text)
    {
        if (_splitLines)
        {
            // Returns the item holding the last line, which is the one added most recently.
            TextListItem result = null;
            string[] lines = _itemProto.SplitTextLines(text);
            
            for (int i = 0; i < lines.Length; ++i)
            {
                result = DoAddText(lines[i], i != 0);
            }

            return result;
        }
        else
        {
            return DoAddText(text);
        }
    }

    public void Activate()
    {
        NGUITools.SetActive(gameObject, true);
        Utility.GUIResetList(this.transform);

        // Re-activating every held item also restores its full opacity and restarts its fade
        // timer.
        foreach (TextListItem item in activeItems)
        {
            item.Activate();
        }
    }

    public void Deactivate()
    {
        NGUITools.SetActive(gameObject, false);
    }

    public bool Active { get { return gameObject.active; } }

    public void ResetFade()
    {
        foreach (TextListItem item in activeItems)
        {
            item.ResetFade();
        }
    }

    void Update()
    {
        // Advances each item's fade timer by this frame's time.
        for (int i = activeItems.Count - 1; i >= 0; --i)
        {
            TextListItem item = activeItems[i];

            if (item.UpdateItem(Time.deltaTime))
            {
            }
        }
    }
}
